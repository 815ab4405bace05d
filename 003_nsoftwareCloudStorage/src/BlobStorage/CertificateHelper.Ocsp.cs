/*
 * Checks a certificate's revocation status over OCSP, and reorders certificate lists so that
 * linked names sit together. CheckOcspStatus finds the responder and issuer URLs, locates the
 * issuer certificate, posts one encoded request and reads the single answer. Problems before an
 * answer arrives either throw MailProtocolException 280 or return false, as throwOnError chooses.
 * A revoked, unknown or mismatched answer throws either way.
 */
using System;

namespace BlobStorage {
internal sealed partial class CertificateHelper {

  /// <summary>
  /// Returns true on a Good answer. The issuer is sought first in the chain, then in the PEM text,
  /// then at the issuer URL.
  /// </summary>
  public static bool CheckOcspStatus(CertificateHandle certificate, CertificateHandle chainHandle, ObjectList2 chain, string issuerCertificates, bool throwOnError) {
    //Step1: determine the url of the OCSP server and the Issuer certificate
    ObjectList2 accessInfo = certificate.aQ();
    if (accessInfo.Count == 0) {
      if (throwOnError) {
        throw new MailProtocolException(280, "OCSP check failed: OCSP is not supported by the certificate.");
      }
      return false;
    }
    string ocspUrl = "";
    string issuerUrl = "";
    // Entries come in method/location pairs, hence the step of two. With pairs [48.2, caUri, 48.1,
    // ocspUri], i=0 sets issuerUrl, i=2 sets ocspUrl, and the loop stops.
    for (int i = 0; i < accessInfo.Count; i += 2) {
      string method = (string) accessInfo[i];
      UriEntry location = (UriEntry) accessInfo[i + 1];
      // Only http and https locations count, so other schemes are skipped. A later matching pair
      // overwrites an earlier one until both URLs are found.
      if (method.Equals("1.3.6.1.5.5.7.48.1") && (location.t.StartsWith("http://", StringComparison.Ordinal) || location.t.StartsWith("https://", StringComparison.Ordinal))) {
        ocspUrl = location.t;
      } else if (method.Equals("1.3.6.1.5.5.7.48.2") && (location.t.StartsWith("http://", StringComparison.Ordinal) || location.t.StartsWith("https://", StringComparison.Ordinal))) {
        issuerUrl = location.t;
      }
      if (ocspUrl.Length > 0 && issuerUrl.Length > 0) {
        break;
      }
    }
    // A missing issuer URL is tolerated, since the issuer may still come from the chain or the PEM
    // text; a missing responder URL is not.
    if (ocspUrl.Length == 0) {
      if (throwOnError) {
        throw new MailProtocolException(280, "OCSP check failed: OCSP is not supported by the certificate.");
      }
      return false;
    }
    string issuerName = NormalizeDistinguishedName(certificate.aU());
    CertificateHandle issuer = (CertificateHandle) null;
    // The chain is searched only when it holds more than one entry. The first candidate whose
    // normalized name equals issuerName wins.
    if (chain.Count > 1) {
      CertificateHandle[] chainCertificates = chainHandle.Z();
      for (int i = 0; i < chainCertificates.Length; i++) {
        CertificateHandle candidate = chainCertificates[i];
        string candidateName = NormalizeDistinguishedName(candidate.ag());
        if (issuerName.Equals(candidateName)) {
          issuer = candidate;
          break;
        }
      }
    }
    if (issuer == null && !ByteSlicer.IsEmpty(issuerCertificates)) {
      string[] pems = SplitPemCertificates(issuerCertificates);
      for (int i = 0; i < pems.Length; i++) {
        CertificateHandle candidate = new CertificateHandle(7, pems[i], "", "*");
        string candidateName = NormalizeDistinguishedName(candidate.ag());
        if (issuerName.Equals(candidateName)) {
          issuer = candidate;
          break;
        }
      }
    }
    // Downloading is the last resort, and an empty or failed download ends the check rather than
    // leaving issuer null.
    if (issuer == null && issuerUrl.Length > 0) {
      byte[] issuerBytes = DownloadBytes(issuerUrl, null, null);
      if (issuerBytes == null || issuerBytes.Length == 0) {
        if (throwOnError) {
          throw new MailProtocolException(280, "Failed to get the Issuer from the url: " + issuerUrl);
        }
        return false;
      }
      issuer = new CertificateHandle(7, issuerBytes, "", "*");
    }
    if (issuer == null) {
      if (throwOnError) {
        throw new MailProtocolException(280, "Failed to find the Issuer of the certificate: " + certificate.ag());
      }
      return false;
    }
    //Step2: create the request
    OcspClient ocsp = new OcspClient();
    ocsp.SetIssuerKeyHash(issuer.aS());
    ocsp.AddRequestCertificate(certificate.aS());
    byte[] request = ocsp.EncodeRequest();

    //Step3: get the response
    ObjectList2 headers = new ObjectList2();
    headers.Add((object) "Content-Type");
    headers.Add((object) "application/ocsp-request");
    byte[] response = DownloadBytes(ocspUrl, headers, request);
    if (response == null || response.Length == 0) {
      if (throwOnError) {
        throw new MailProtocolException(280, "Failed to get a valid response from the OCSP server: " + ocspUrl);
      }
      return false;
    }
    ocsp.ParseResponse(response);

    //Step4: read the response
    ObjectList2 responses = ocsp.GetResponses();
    // One certificate was added to the request, so anything but exactly one answer is rejected,
    // even when throwOnError is false.
    if (!(responses.Count == 1)) {
      throw new MailProtocolException(280, "OCSP response doesn't match request");
    }
    SingleResponse2 single = (SingleResponse2) responses[0];
    if (single.CertStatus != OcspCertStatus.Good) {
      if (single.CertStatus == OcspCertStatus.Revoked) {
        throw new MailProtocolException(280, "The certificate was revoked. The revocation date is: " + single.RevocationTime +
          ". Reason: " + single.RevocationReason.ToString());
      }
      if (single.CertStatus == OcspCertStatus.Unknown) {
        throw new MailProtocolException(280, "Unknown certificate");
      }
    }

    return true;
  }

  /// <summary>
  /// OrderChain sorts a parallel list of q values. Each original is then passed to V with the index
  /// its q value reached.
  /// </summary>
  public static void SortByKey(ObjectList2 items) {
    ObjectList2 originals = new ObjectList2();
    ObjectList2 readers = new ObjectList2();
    for (int i = 0; i < items.Count; i++) {
      readers.Add((object) ((Tls) items[i]).q);
      originals.Add(items[i]);
    }
    OrderChain(readers);
    for (int i = 0; i < items.Count; i++) {
      int position = readers.IndexOf((object) ((Tls) originals[i]).q);
      items.V(originals[i], position);
    }
  }

  /// <summary>
  /// Rebuilds the list in place. Starting from the first entry it collects issuers; from the last
  /// ordered entry it collects subjects; then it appends whatever matched neither. Lists of zero or
  /// one entry stay unchanged.
  /// </summary>
  public static void OrderChain(ObjectList2 certificates) {
    if (!(certificates.Count > 1)) {
      return;
    }
    ObjectList2 ordered = new ObjectList2();
    CertificateReader current = (CertificateReader) certificates[0];
    certificates.RemoveAt(0);
    ordered.Add((object) current);
    // Each match leaves certificates, so the candidate list shrinks and the loop ends.
    while (true) {
      CertificateReader issuer = FindNextLink(current, certificates, true);
      if (issuer != null) {
        current = issuer;
        ordered.D(current, 0);
        certificates.Remove((object) issuer);
      } else {
        break;
      }
    }
    current = (CertificateReader) ordered[ordered.Count - 1];
    while (true) {
      CertificateReader subject = FindNextLink(current, certificates, false);
      if (subject != null) {
        current = subject;
        ordered.Add((object) current);
        certificates.Remove((object) subject);
      } else {
        break;
      }
    }
    for (int i = 0; i < certificates.Count; i++) {
      ordered.Add(certificates[i]);
    }
    certificates.Clear();
    for (int i = 0; i < ordered.Count; i++) {
      certificates.Add(ordered[i]);
    }
  }

  /// <summary>
  /// Removes and returns the first candidate whose subject value equals current's issuer value
  /// (findIssuer true), or whose issuer value equals current's subject value (false). Returns null
  /// if none matches.
  /// </summary>
  private static CertificateReader FindNextLink(CertificateReader current, ObjectList2 candidates, bool findIssuer) {
    string subject = e(current.N.a.B.K);
    string issuer = e(current.N.a.N.K);
    if (findIssuer) {
      for (int i = 0; i < candidates.Count; i++) {
        CertificateReader candidate = (CertificateReader) candidates[i];
        string candidateSubject = e(candidate.N.a.B.K);
        if (issuer.Equals(candidateSubject)) {
          candidates.RemoveAt(i);
          return candidate;
        }
      }
    } else {
      for (int i = 0; i < candidates.Count; i++) {
        CertificateReader candidate = (CertificateReader) candidates[i];
        string candidateIssuer = e(candidate.N.a.N.K);
        if (subject.Equals(candidateIssuer)) {
          candidates.RemoveAt(i);
          return candidate;
        }
      }
    }
    return null;
  }
}
}
