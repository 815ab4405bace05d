/*
 * Turns a blob-service XML listing into BlobEntry objects and prefix names, and a block-list
 * response into BlockListEntry objects, raising an event for each entry. Each method walks a
 * shared XPath cursor: it selects a node with SetXPath, SelectChild, SelectChildPath or
 * XPathExistsAsync, then reads the selected node with GetNodeText, GetNodeInt and similar. Because
 * the reads depend on whatever node was selected last, the order of each select and read pair
 * matters. Parsed entries are appended to the instance lists blobs and blockEntries.
 */
using System;
using System.Text;
using System.Threading.Tasks;
#pragma warning disable
#pragma warning disable 1591

namespace BlobStorage
{
	internal partial class BlobListing : RequestBase, IBlobEvents, IBaseTransferEvents, ISslEvents
	{
		private async Task ParseBlobListAsync()
		{
			TextBuffer3 listResult;
			int blobCount;

			// Reads ContainerName into a new buffer; when the listing has no ContainerName
			// element, blobPath is used as the container name for every blob instead.
			bool containerFound = await this.ReadStringAsync("/EnumerationResults", "ContainerName", listResult = new TextBuffer3());

			if(!containerFound)
			{
				listResult.CopyFrom(this.blobPath);
			}

			this.SetXPath("/EnumerationResults/Blobs");
			// The child count is taken once, before the loop moves the cursor, so it must be read
			// while /EnumerationResults/Blobs is still selected.
			blobCount = this.GetChildCount();

			TextBuffer3 blobResult = new TextBuffer3();
			{
				// Child indexes are 1-based, so with three children the loop visits 1, 2 and 3;
				// with zero children it does nothing.
				for(int blobIndex = (1); blobIndex <= (blobCount); blobIndex = (blobIndex) + (1))
				{
					this.SelectChild("/EnumerationResults/Blobs", blobIndex);

					if(this.CompareText("Blob", this.GetNodeName()) == (0))
					{
						// Stores the path of this Blob element so that every property lookup below
						// is relative to this blob and not to the list.
						blobResult.SetText(this.GetCurrentPath());
						BlobEntry currentBlob;
						currentBlob = new BlobEntry();
						currentBlob.SetContainerName(listResult.GetText());

						// Each property is optional: if the check fails, the setter is skipped and
						// the entry keeps its default. When it succeeds, the value is read from
						// the node that is selected right after the check.
						if(await this.XPathExistsAsync(blobResult.GetText(), "/Properties/AccessTier"))
						{
							currentBlob.SetAccessTier(this.GetNodeText());
						}

						if(await this.XPathExistsAsync(blobResult.GetText(), "/Properties/AccessTierChangeTime"))
						{
							currentBlob.SetAccessTierChangeTime(this.GetNodeText());
						}

						if(await this.XPathExistsAsync(blobResult.GetText(), "/Properties/AccessTierInferred"))
						{
							currentBlob.SetAccessTierInferred(this.GetNodeBool());
						}

						if(await this.XPathExistsAsync(blobResult.GetText(), "/Properties/ArchiveStatus"))
						{
							currentBlob.SetArchiveStatus(this.GetNodeText());
						}

						if(await this.XPathExistsAsync(blobResult.GetText(), "/Properties/Cache-Control"))
						{
							currentBlob.SetCacheControl(this.GetNodeText());
						}

						if(await this.XPathExistsAsync(blobResult.GetText(), "/Properties/Content-Disposition"))
						{
							currentBlob.SetContentDisposition(this.GetNodeText());
						}

						if(await this.XPathExistsAsync(blobResult.GetText(), "/Properties/Content-Encoding"))
						{
							currentBlob.SetContentEncoding(this.GetNodeText());
						}

						if(await this.XPathExistsAsync(blobResult.GetText(), "/Properties/Content-Language"))
						{
							currentBlob.SetContentLanguage(this.GetNodeText());
						}

						if(await this.XPathExistsAsync(blobResult.GetText(), "/Properties/Content-Length"))
						{
							currentBlob.SetContentLength(this.GetNodeLong());
						}

						if(await this.XPathExistsAsync(blobResult.GetText(), "/Properties/Content-MD5"))
						{
							currentBlob.SetContentMd5(this.GetNodeText());
						}

						if(await this.XPathExistsAsync(blobResult.GetText(), "/Properties/Content-Type"))
						{
							currentBlob.SetContentType(this.GetNodeText());
						}

						if(await this.XPathExistsAsync(blobResult.GetText(), "/Properties/Creation-Time"))
						{
							currentBlob.SetCreationTime(this.GetNodeText());
						}

						if(await this.XPathExistsAsync(blobResult.GetText(), "/Properties/Etag"))
						{
							currentBlob.SetEtag(this.GetNodeText());
						}

						if(await this.XPathExistsAsync(blobResult.GetText(), "/Properties/LeaseStatus"))
						{
							// Only the text "locked" gives true; any other value, such as
							// "unlocked", gives false.
							currentBlob.SetLeaseLocked((0) == this.CompareText("locked", this.GetNodeText()));
						}

						if(await this.XPathExistsAsync(blobResult.GetText(), "/Properties/LeaseDuration"))
						{
							// Only the text "infinite" gives true; any other duration text gives
							// false.
							currentBlob.SetLeaseInfinite((0) == this.CompareText("infinite", this.GetNodeText()));
						}

						if(await this.XPathExistsAsync(blobResult.GetText(), "/Properties/LeaseState"))
						{
							currentBlob.SetLeaseState(this.ParseLeaseState(this.GetNodeText()));
						}

						if(await this.XPathExistsAsync(blobResult.GetText(), "/Properties/RemainingRetentionDays"))
						{
							currentBlob.SetRemainingRetentionDays(this.GetNodeInt());
						}

						if(await this.XPathExistsAsync(blobResult.GetText(), "/Properties/Last-Modified"))
						{
							// The text is decoded with an HTTP-date pattern made of weekday, day,
							// month name, four-digit year, a 24-hour time and a literal GMT.
							currentBlob.SetLastModified(this.DecodeValue(this.GetNodeText(), "ddd, dd MMM yyyy HH':'mm':'ss 'GMT'", this.lastModifiedText));
						}

						if(await this.XPathExistsAsync(blobResult.GetText(), "/Name"))
						{
							currentBlob.SetName(this.GetNodeText());
						}

						if(await this.XPathExistsAsync(blobResult.GetText(), "/Properties/x-ms-blob-sequence-number"))
						{
							currentBlob.SetSequenceNumber(this.GetNodeLong());
						}

						if(await this.XPathExistsAsync(blobResult.GetText(), "/Snapshot"))
						{
							currentBlob.SetSnapshot(this.GetNodeText());
						}

						if(await this.XPathExistsAsync(blobResult.GetText(), "/Deleted"))
						{
							currentBlob.SetDeleted(this.GetNodeBool());
						}

						if(await this.XPathExistsAsync(blobResult.GetText(), "/Properties/DeletedTime"))
						{
							currentBlob.SetDeletedTime(this.GetNodeText());
						}

						if(await this.XPathExistsAsync(blobResult.GetText(), "/Properties/BlobType"))
						{
							currentBlob.SetBlobType(this.ParseBlobType(this.GetNodeText()));
						}

						// The entry is added to blobs before the event is raised, so a handler
						// that reads the collection already finds this blob in it.
						this.blobs.Add((object)currentBlob);
						
						this.FireBlobList(currentBlob.GetContainerName(), currentBlob.GetName(), currentBlob.GetBlobType(), currentBlob.GetSnapshot(), currentBlob.GetContentLength(), currentBlob.GetContentType(), currentBlob.GetEtag(), currentBlob.GetLastModified(), currentBlob.GetLeaseState(), currentBlob.GetAccessTier(), currentBlob.GetDeleted(), currentBlob.GetDeletedTime());
						
						// Metadata events are raised only when isSecondary is set, and always
						// after the BlobList event for the same blob.
						if(this.isSecondary)
						{
						if(await this.XPathExistsAsync(blobResult.GetText(), "/Metadata"))
						{
						if(this.GetChildCount() > 0)
						{
							blobResult.SetText(this.GetCurrentPath());
							int metadataTotal = this.GetChildCount();
							{
								for(int metadataIndex = 1; metadataIndex <= metadataTotal; metadataIndex += 1)
								{
									this.SelectChild(blobResult.GetText(), metadataIndex);

									// Entries named x-ms-invalid-name are skipped; every other
									// child is reported by its element name and text.
									if(this.CompareText("x-ms-invalid-name", this.GetNodeName()) != 0)
									{
											this.FireMetadataList(currentBlob.GetName(), currentBlob.GetContainerName(), currentBlob.GetSnapshot(), this.GetNodeName(), this.GetNodeText());
									}
								}
							}
						}
						}
						}
					}
					else if(this.CompareText("BlobPrefix", this.GetNodeName()) == (0))
					{
						// A BlobPrefix element carries only a name, which is read directly by
						// index. It is not added to blobs.
						this.SelectChildPath("/EnumerationResults/Blobs", blobIndex, "/Name");
						
						if(this.allowOverwrite)
						{
							// When allowOverwrite is set, the prefix name is also collected in
							// tierName.
							this.tierName.Add(this.GetNodeText());
						}
						
						this.FirePrefixList(this.GetNodeText());
					}
				}
			}
		}

		/// <summary>
		/// Reads every block under listPath and tags each one with blockSequence as its block type.
		/// If the path is absent, nothing is added and no event is raised.
		/// </summary>
		private async Task ReadBlockAsync(string listPath, int blockSequence)
		{
			int blockCount;
			if(await this.XPathExistsAsync(listPath))
			{
				blockCount = this.GetChildCount();
				{
					for(int blockIndex = 1; blockIndex <= blockCount; blockIndex += 1)
					{
						BlockListEntry currentBlock;
						currentBlock = new BlockListEntry();

						this.SelectChildPath(listPath, blockIndex, "/Name");
						
						// With validateNames set, the raw name is passed through nameBuffer.Decode
						// before it is stored. Otherwise the node text is stored as it is.
						if(this.validateNames)
						{
							this.nameBuffer.SetText(this.GetNodeText());
							this.nameBuffer.Decode();
							currentBlock.SetName(this.nameBuffer.GetText());
						}
						else
						{
							currentBlock.SetName(this.GetNodeText());
						}

						this.SelectChildPath(listPath, blockIndex, "/Size");
						currentBlock.SetSize(this.GetNodeInt());
						// The block type comes from the caller and not from the XML.
						currentBlock.SetBlockType(blockSequence);

						this.blockEntries.Add((object)currentBlock);
						
						this.FireBlockList(currentBlock.GetName(), currentBlock.GetSize(), currentBlock.GetBlockType());
					}
				}
			}
		}

		private async Task ReadBlockListAsync()
		{
			// Clearing first keeps a repeated call from adding to entries left by an earlier
			// response.
			this.blockEntries.Clear();
			// Committed blocks (type 0) are read before uncommitted blocks (type 1), so
			// blockEntries and the BlockList events follow that order.
			await this.ReadBlockAsync("/BlockList/CommittedBlocks", 0);
			await this.ReadBlockAsync("/BlockList/UncommittedBlocks", 1);
		}
	}
}
