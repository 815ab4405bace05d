/*
 * Copies fields from a JSON response held by the inherited element accessor into plain state
 * objects, and raises a listing event for each entry. Every read has two steps: a path lookup that
 * reports whether the value exists, then a read that takes no path (FinishAsync or GetEcdheCurves)
 * and returns the value that lookup selected. The two steps must therefore stay next to each
 * other. When a field is absent its setter is not called, so the target keeps whatever value it
 * already had.
 */
using BlobStorage;
using System;
using System.Threading.Tasks;

namespace BlobStorage
{
    internal partial class DropboxClient : ElementAccessor, ISharedLinkEvents, IBaseTransferEvents, ISslEvents
    {
        /// <summary>
        /// Fills account from the account fields found in the response. The setters do not follow
        /// the JSON names: country goes to SetItemId and email goes to SetCursor, for example.
        /// Anyone using these values must read them by setter, not by field meaning.
        /// </summary>
        public async Task LoadAccountInfoAsync(FileUploadState account)
        {
            bool hasCountry = await ((ElementAccessor)this).ExtractHeader("/json/country");
            if (hasCountry)
            {
                account.SetItemId(((ElementAccessor)this).FinishAsync());
            }

            bool hasDisplayName = await ((ElementAccessor)this).ExtractHeader("/json/name/display_name");
            if (hasDisplayName)
            {
                account.SetItemTag(((ElementAccessor)this).FinishAsync());
            }

            bool hasEmail = await ((ElementAccessor)this).ExtractHeader("/json/email");
            if (hasEmail)
            {
                account.SetCursor(((ElementAccessor)this).FinishAsync());
            }

            bool hasGivenName = await ((ElementAccessor)this).ExtractHeader("/json/name/given_name");
            if (hasGivenName)
            {
                account.SetAccessKey(((ElementAccessor)this).FinishAsync());
            }

            bool hasHomePath = await ((ElementAccessor)this).ExtractHeader("/json/root_info/home_path");
            if (hasHomePath)
            {
                account.SetToken(((ElementAccessor)this).FinishAsync());
            }

            bool hasHomeNamespace = await ((ElementAccessor)this).ExtractHeader("/json/root_info/home_namespace_id");
            if (hasHomeNamespace)
            {
                account.SetContentHash(((ElementAccessor)this).FinishAsync());
            }

            bool hasAccountId = await ((ElementAccessor)this).ExtractHeader("/json/account_id");
            if (hasAccountId)
            {
                account.SetRevision(((ElementAccessor)this).FinishAsync());
            }

            bool hasSurname = await ((ElementAccessor)this).ExtractHeader("/json/name/surname");
            if (hasSurname)
            {
                account.SetResourceUrl(((ElementAccessor)this).FinishAsync());
            }

            bool hasRootNamespace = await ((ElementAccessor)this).ExtractHeader("/json/root_info/root_namespace_id");
            if (hasRootNamespace)
            {
                account.SetDisplayLabel(((ElementAccessor)this).FinishAsync());
            }

            bool hasTeamId = await ((ElementAccessor)this).ExtractHeader("/json/team/id");
            if (hasTeamId)
            {
                account.SetRootPath(((ElementAccessor)this).FinishAsync());
            }

            bool hasTeamMemberId = await ((ElementAccessor)this).ExtractHeader("/json/team_member_id");
            if (hasTeamMemberId)
            {
                account.SetFolderPath(((ElementAccessor)this).FinishAsync());
            }

            bool hasTeamName = await ((ElementAccessor)this).ExtractHeader("/json/team/name");
            if (hasTeamName)
            {
                account.SetDisplayTitle(((ElementAccessor)this).FinishAsync());
            }

            bool hasAccountType = await ((ElementAccessor)this).ExtractHeader("/json/account_type/.tag");
            if (hasAccountType)
            {
                // Only the account type tag is passed through oX before it is stored, so
                // SetAttempt receives the converted value rather than the raw read.
                account.SetAttempt(oX(((ElementAccessor)this).FinishAsync()));
            }
        }

        /// <summary>
        /// Reads storage usage into usage. The allocation tag decides between two outcomes: either
        /// one allocated figure is stored, or the team figures are stored along with a per-user
        /// allocation.
        /// </summary>
        public async Task LoadAllocationAsync(FileUploadState usage)
        {
            bool hasUsed = await ((ElementAccessor)this).ExtractHeader("/json/used");
            if (hasUsed)
            {
                usage.SetTimestamp(((ElementAccessor)this).GetEcdheCurves());
            }

            ((ElementAccessor)this).SetPath("/json/allocation/.tag");
            // The tag is read without a presence check. When B returns 0 for "individual" and the
            // tag, only the allocated size is kept, in the checksum slot, and the method returns
            // before any team path is looked up.
            if (((Defaults)this).B("individual", ((ElementAccessor)this).FinishAsync()) == 0)
            {
                bool allocated = await ((ElementAccessor)this).ExtractHeader("/json/allocation/allocated");
                if (allocated)
                {
                    usage.SetChecksum(((ElementAccessor)this).GetEcdheCurves());
                }
                return;
            }

            bool allocated2 = await ((ElementAccessor)this).ExtractHeader("/json/allocation/allocated");
            if (allocated2)
            {
                usage.SetPosition(((ElementAccessor)this).GetEcdheCurves());
            }

            bool used = await ((ElementAccessor)this).ExtractHeader("/json/allocation/used");
            if (used)
            {
                usage.SetLength(((ElementAccessor)this).GetEcdheCurves());
            }

            bool allocatedUserWithinTeamSpace = await ((ElementAccessor)this).ExtractHeader("/json/allocation/user_within_team_space_allocated");
            if (allocatedUserWithinTeamSpace)
            {
                usage.SetChecksum(((ElementAccessor)this).GetEcdheCurves());
            }

            // If the checksum is still 0 after the team reads, it falls back to the team's
            // allocated size. On a fresh object with allocated 5000 and no
            // user_within_team_space_allocated, the checksum becomes 5000.
            if (usage.GetChecksum() == 0L)
            {
                usage.SetChecksum(usage.GetPosition());
            }
        }

        public async Task LoadEntriesAsync()
        {
            TextBuffer3 pathBuffer = new TextBuffer3();
            // The && short-circuits, so GetLocalFileName is consulted only when is_deleted exists.
            // Both must hold for every entry of this listing to be marked active.
            bool isDeletedSet = await ((ElementAccessor)this).ExtractHeader("/json/is_deleted") && ((ElementAccessor)this).GetLocalFileName();
            bool useMatches = await ((ElementAccessor)this).ExtractHeader("/json/matches");
            if (!useMatches)
            {
                ((ElementAccessor)this).SetPath("/json/entries");
            }
            // Only the entries case repositions the accessor before the count is read. In the
            // matches case, GetTimeout reads from the position the matches lookup left behind.
            int count = ((ElementAccessor)this).GetTimeout();
            // Indices start at 1 and include count, so a count of 3 visits [1], [2] and [3]. A
            // count of 0 or less adds nothing and fires no event.
            for (int i = 1; i <= count; i++)
            {
                FileMetadata entry = new FileMetadata();
                // Matches nest each item two levels deeper, so the path depends on the source. For
                // example, index 2 gives /json/matches/[2]/metadata/metadata.
                pathBuffer.U(useMatches ? "/json/matches/[%d]/metadata/metadata" : "/json/entries/[%d]", i);
                // Z must finish filling entry before the active flag, the add and the event below,
                // since they all read from it.
                await Z(pathBuffer.T(), entry);
                if (isDeletedSet)
                {
                    entry.SetActive(true);
                }
                // eei grows across calls and nothing here clears it, so a second listing is
                // appended after the first.
                this.eei.Add(entry);
                FireResourceList(entry.GetMimeType(), entry.GetOwner(), entry.GetEtag(), entry.GetRevisionCount(), entry.GetThumbnail(), entry.GetSize(), entry.GetStatusCode(), entry.GetRevisionTag(), entry.GetHash(), entry.IsActive());
            }
        }
    }
}
