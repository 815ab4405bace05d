/*
 * Builds, signs and verifies X.509 certificates and certificate requests, and holds helpers for
 * PKCS#12 encryption, MAC and distinguished-name handling. BuildCertificate is the core: it fills
 * a to-be-signed certificate from a key pair and a DN string, then signs the encoded TBS bytes
 * with either the subject's own key or an issuer handle's key. CreateSelfSignedCertificate and
 * SignCertificateRequest both feed into it, the latter after decoding a PEM or DER request.
 * Signatures from CipherFactory come back as raw bytes; DSA and ECDSA results are split in half
 * into r and s and DER-encoded. Stored signatures get a leading zero byte, which the verify path
 * skips.
 */
using System;
using System.Globalization;

namespace BlobStorage
{
internal sealed partial class CertificateBuilder {
/// <summary>
/// Issues a self-signed certificate with serial 1. It is valid from now for 365 days and signed
/// with SHA256. Any exception from the build, and a key with no private part, both end in
/// MailException 291.
/// </summary>
public static CertificateStructure CreateSelfSignedCertificate(AsymmetricKeyPair f, String j)
{
    try
    {
        if (f.HasPrivateKey())
        {
            {
                return BuildCertificate(f, j, 1, 0, 365, null, null, "SHA256");
            }
        }
    }
    catch (Exception e)
        {}
    throw new MailException(291, "Cannot create certficate.");
}
/// <summary>
/// Parameters: q is the serial number, aa is the start offset in days from now, and ab is the
/// length of validity in days. ac is the issuer handle, or null for self-signed. ad is a list of
/// CustomExtension and ae is a hash name. The signature OID is chosen from the signer's key type:
/// the issuer's when ac is given, otherwise the subject key's.
/// </summary>
public static CertificateStructure BuildCertificate(AsymmetricKeyPair f, String j, int q, int aa, int ab, CertificateHandle2 ac, ObjectList ad, String ae)
{
    String af = "";
    // Key type 1 takes its OID from the hash name. Type 2 always uses the one DSA OID. Type 3
    // follows the EC curve and type 4 uses the Ed key's own OID.
    int ag = (ac == null) ? (f.KeyType) : (ac.GetKeyType());
    if (ag == 1)
    {
        af = HashNameToOid(ae);
    }
    else if (ag == 2)
    {
        af = "1.2.840.10040.4.3";
    }
    else if (ag == 3)
    {
        af = EcdsaSignatureOid(f.EcKey.Curve);
    }
    else if (ag == 4)
    {
        af = f.EdKey.GetOid();
    }
    AlgorithmIdentifier ah;
    ah = new AlgorithmIdentifier();
    // Version value 2 is the DER encoding of an X.509 v3 certificate, which is needed because
    // extensions may follow.
    ah.Value = 2;
    CertificateStructure ai = new CertificateStructure();
    ai.TBSCertificate.version.Inner = ah;
    // The serial is built as a positive big number from the int's bytes, so the encoded INTEGER is
    // not read as negative.
    ai.TBSCertificate.serialNumber.Content = new BigNumber(1, StringUtil.IntToBytes(q)).ToByteArray();
    // A self-signed certificate has issuer equal to subject. Otherwise the issuer name is copied
    // from the decoded subject of the issuing certificate.
    if (ac == null)
    {
        ai.TBSCertificate.issuer.RdnSequence = ParseDistinguishedName(j);
    }
    else
    {
        CertificateStructure at = new CertificateStructure();
        at.Decode(ac.GetEncoded());
        ai.TBSCertificate.issuer.RdnSequence = at.TBSCertificate.subject.RdnSequence;
    }
    // The one-element array is an out slot: EncodeCertificateTime writes there which time encoding
    // it chose. It is read into TimeType straight after each call, before the next call overwrites
    // it.
    int[] aj = new int[1];
    ValidityTime co;
    co = ai.TBSCertificate.validity.notBefore;
    DateTime av = DateTime.UtcNow;
    co.Encoded = EncodeCertificateTime(av.AddDays(aa), aj);
    ai.TBSCertificate.validity.notBefore.TimeType = aj[0];
    ValidityTime cp;
    cp = ai.TBSCertificate.validity.notAfter;
    // UtcNow is read again, so notAfter is now + aa + ab days. For example aa=0 and ab=365 gives
    // one year from issue, and aa=-1 moves both dates back one day.
    av = DateTime.UtcNow;
    av = av.AddDays(aa);
    cp.Encoded = EncodeCertificateTime(av.AddDays(ab), aj);
    ai.TBSCertificate.validity.notAfter.TimeType = aj[0];
    ai.TBSCertificate.subject.RdnSequence = ParseDistinguishedName(j);
    byte[] ak = null;
    ai.TBSCertificate.subjectPublicKeyInfo = BuildPublicKeyInfo(f);
    ai.TBSCertificate.signature.algorithm.Value = af;
    // The extensions field is only marked present when at least one extension is supplied. A null
    // or empty list leaves it out.
    if ((ad != null) && (ad.Count > 0))
    {
        ai.TBSCertificate.extensions.IsPresent = true;
        ExtensionList ax = new ExtensionList();
        for (int az = 0; az < ad.Count; az++)
        {
            CustomExtension bc = (CustomExtension) (ad[az]);
            String be = bc.GetOid();
            Extension bg = new Extension();
            bg.extnId.Value = be;
            bg.extnValue.Content = bc.GetValue();
            if (bc.IsCritical())
            {
                bg.critical.IsPresent = true;
                // 0xFF is the DER encoding of BOOLEAN TRUE. A non-critical extension omits the
                // field instead of encoding FALSE, as DER requires for defaults.
                bg.critical.Content = new Byte[] {(byte) 255};
            }
            else
            {
                bg.critical.IsPresent = false;
            }
            ax.Add(bg);
        }
        ai.TBSCertificate.extensions.Content = ax.Encode();
    }
    if (ac != null)
    {
        // Issuer-signed path: the TBS bytes are signed with the issuer handle's private key. Types
        // 3 and 4 throw here, so only RSA and DSA issuers can sign.
        if (ac.GetKeyType() == 1)
        {
            ai.signatureAlgorithm.algorithm.Value = af;
            System.Security.Cryptography.RSAParameters bu = ((System.Security.Cryptography.RSAParameters) (GetPrivateKeyParameters(ac)));
            ak = CipherFactory.Sign(bu, ai.TBSCertificate.Encode(), RsaOidToHashName(af));
        } else if (ac.GetKeyType() == 2)
        {
            ai.signatureAlgorithm.algorithm.Value = af;
            System.Security.Cryptography.DSAParameters bx = ((System.Security.Cryptography.DSAParameters) (GetDsaKeyParameters(ac)));
            // DSA here always signs with SHA1, matching the fixed DSA OID set earlier. The raw
            // result is r followed by s, equal halves.
            Byte[] by = CipherFactory.Sign(bx, ai.TBSCertificate.Encode(), "SHA1");
            DsaSignatureSequence bz;
            bz = new DsaSignatureSequence();
            bz.r.Content = StringUtil.SubArray(by, 0, (by.Length / 2));
            bz.s.Content = StringUtil.SubArray(by, (by.Length / 2), (by.Length / 2));
            ak = bz.Encode();
        }
        else
        {
            if (ac.GetKeyType() == 3)
            {
                throw new MailException("ECDSA issuing certificates are not supported.");
            }
            else if (ac.GetKeyType() == 4)
            {
                throw new MailException("EdDSA issuing certificates are not supported.");
            }
        }
    }
    else
    {
        if (f.IsRsa())
        {
            ai.signatureAlgorithm.algorithm.Value = af;
            ak = CipherFactory.Sign(f.GetRsaParameters(), ai.TBSCertificate.Encode(), RsaOidToHashName(af));
        }
        else if (f.IsDsa())
        {
            ai.signatureAlgorithm.algorithm.Value = af;
            Byte[] ch = CipherFactory.Sign(f.GetDsaParameters(), ai.TBSCertificate.Encode(), "SHA1");
            DsaSignatureSequence ci;
            ci = new DsaSignatureSequence();
            ci.r.Content = StringUtil.SubArray(ch, 0, (ch.Length / 2));
            ci.s.Content = StringUtil.SubArray(ch, (ch.Length / 2), (ch.Length / 2));
            ak = ci.Encode();
        }
        else if (f.IsEcdsa())
        {
            ai.signatureAlgorithm.algorithm.Value = af;
            Byte[] ck = CipherFactory.Sign(f.GetEcKey(), ai.TBSCertificate.Encode(), EcdsaOidToHashName(af));
            EcdsaSignatureSequence cl;
            cl = new EcdsaSignatureSequence();
            // ECDSA halves go through ToUnsignedInteger so that r and s are encoded as positive
            // INTEGERs.
            cl.r.Content = CipherFactory.ToUnsignedInteger(StringUtil.SubArray(ck, 0, (ck.Length / 2)));
            cl.s.Content = CipherFactory.ToUnsignedInteger(StringUtil.SubArray(ck, (ck.Length / 2), (ck.Length / 2)));
            ak = cl.Encode();
        }
        else if (f.IsEdDsa())
        {
            ai.signatureAlgorithm.algorithm.Value = af;
            // EdDSA algorithm identifiers carry no parameters, so the field is marked absent. The
            // Ed signature needs no hash name.
            ai.signatureAlgorithm.parameters.SetPresent(false);
            ak = CipherFactory.Sign(f.GetEdKey(), ai.TBSCertificate.Encode(), (string) (null));
        }
    }
    byte[] al;
    // The signature is a BIT STRING; its first content byte counts unused bits. A zero byte is
    // prepended before the signature bytes, so a 256-byte RSA signature becomes 257 bytes.
    al = new Byte[(ak.Length + 1)];
    System.Array.Copy(ak, 0, al, 1, ak.Length);
    ai.signature.Content = al;
    return ai;
}
/// <summary>
/// Builds and signs a certificate request (version 0) for key f. j is the subject DN and aa holds
/// optional attributes. q is a hash name turned into an RSA signature OID, which DSA, ECDSA and
/// EdDSA keys then overwrite with their own OID and no parameters.
/// </summary>
public static CsrResult BuildSignedResponse(AsymmetricKeyPair f, String j, String q, ObjectList aa)
{
    CsrResult ab;
    ab = new CsrResult();
    ab.requestInfo.version.Value = 0;
    ab.requestInfo.subject.RdnSequence = ParseDistinguishedName(j);
    ab.requestInfo.subjectPublicKeyInfo = BuildPublicKeyInfo(f);
    ab.signatureAlgorithm.algorithm.Value = HashNameToOid(q);
    if ((aa != null) && (aa.Count > 0))
    {
        ab.requestInfo.attributes.IsPresent = true;
        ab.requestInfo.attributes.Values = aa;
    }
    if (f.IsDsa())
    {
        ab.signatureAlgorithm.algorithm.Value = "1.2.840.10040.4.3";
        ab.signatureAlgorithm.parameters.SetPresent(false);
    }
    if (f.IsEcdsa())
    {
        ab.signatureAlgorithm.algorithm.Value = EcdsaSignatureOid(f.EcKey.Curve);
        ab.signatureAlgorithm.parameters.SetPresent(false);
    }
    else if (f.IsEdDsa())
    {
        ab.signatureAlgorithm.algorithm.Value = f.EdKey.GetOid();
        ab.signatureAlgorithm.parameters.SetPresent(false);
    }
    Byte[] ac = null;
    if (f.IsRsa())
    {
        // The RSA hash is recovered from the OID just stored, so q must resolve to an OID that
        // RsaOidToHashName knows. Otherwise it throws CryptographicException.
        ac = CipherFactory.Sign(f.RsaKey, ab.requestInfo.Encode(), RsaOidToHashName(ab.signatureAlgorithm.algorithm.Value));
    }
    else if (f.IsDsa())
    {
        Byte[] ak = CipherFactory.Sign(f.DsaKey, ab.requestInfo.Encode(), "SHA1");
        DsaSignatureSequence al;
        al = new DsaSignatureSequence();
        al.r.Content = StringUtil.SubArray(ak, 0, (ak.Length / 2));
        al.s.Content = StringUtil.SubArray(ak, (ak.Length / 2), (ak.Length / 2));
        ac = al.Encode();
    }
    else if (f.IsEcdsa())
    {
        Byte[] an = CipherFactory.Sign(f.EcKey, ab.requestInfo.Encode(), EcdsaOidToHashName(ab.signatureAlgorithm.algorithm.Value));
        EcdsaSignatureSequence ao;
        ao = new EcdsaSignatureSequence();
        ao.r.Content = CipherFactory.ToUnsignedInteger(StringUtil.SubArray(an, 0, (an.Length / 2)));
        ao.s.Content = CipherFactory.ToUnsignedInteger(StringUtil.SubArray(an, (an.Length / 2), (an.Length / 2)));
        ac = ao.Encode();
    }
    else if (f.IsEdDsa())
    {
        ac = CipherFactory.Sign(f.EdKey, ab.requestInfo.Encode(), (string) (null));
    }
    // The same zero unused-bits byte is prepended here as for certificates.
    byte[] ad;
    ad = new Byte[(ac.Length + 1)];
    System.Array.Copy(ac, 0, ad, 1, ac.Length);
    ab.signature.Content = ad;
    return ab;
}
/// <summary>
/// Accepts PEM text under either request label, or, when neither block decodes, the raw bytes as
/// DER. The subject, public key and requested extensions are taken from the request and passed to
/// BuildCertificate. The result is returned as PEM text under the CERTIFICATE label. Decode
/// failures raise code 271 and build failures raise code 288.
/// </summary>
public static String SignCertificateRequest(byte[] f, int j, int q, int aa, CertificateHandle2 ab, String ac)
{
    String ad = StringUtil.BytesToString(f);
    byte[] ae = DecodePemBlock(ad, "NEW CERTIFICATE REQUEST");
    if (ae == null)
        ae = DecodePemBlock(ad, "CERTIFICATE REQUEST");
    if (ae == null)
        ae = f;
    CsrResult af;
    af = new CsrResult();
    try
    {
        af.Decode(ae);
    }
    catch (MailException e)
    {
        throw new MailException(271, "Invalid CSR. " + MailException.DescribeError(e));
    }
    AsymmetricKeyPair ag;
    ag = new AsymmetricKeyPair();
    LoadPublicKeyInfo(ag, af.requestInfo.subjectPublicKeyInfo);
    // The subject passes through a DN string and is parsed again inside BuildCertificate, rather
    // than being copied as encoded RDNs.
    String ah = ToDistinguishedNameString(af.requestInfo.subject.RdnSequence);
    ObjectList ai = ParseExtensions(GetExtensionRequest(af.requestInfo.attributes));
    try
    {
        CertificateStructure am = BuildCertificate(ag, ah, j, q, aa, ab, ai, ac);
        return StringUtil.BytesToString(StringUtil.ToPem(am.Encode(), "CERTIFICATE"));
    }
    catch (Exception e)
    {
        throw new MailException(288, "Sign CSR failed. " + MailException.DescribeError(e));
    }
}
/// <summary>
/// f is the certificate to check, decoded as a chain element. j holds the encoded issuer
/// certificate whose public key is used.
/// </summary>
public static bool VerifyCertificate(byte[] f, byte[] j)
{
    ChainLink q;
    q = new ChainLink();
    q.Decode(f);
    return VerifyCertificateSignature(q.Certificate, new CertificateHandle2(j));
}
/// <summary>
/// The TBS part is encoded again and checked against the stored signature under the certificate's
/// own signature OID.
/// </summary>
public static bool VerifyCertificateSignature(CertificateStructure f, CertificateHandle2 j)
{
    return VerifySignatureData(f.signature.Content, f.TBSCertificate.Encode(), f.signatureAlgorithm.algorithm.Value, j);
}
/// <summary>
/// f is the BIT STRING content with its leading unused-bits byte, j is the signed data and q is the
/// signature OID. Key types other than 1 to 4 return false rather than throwing.
/// </summary>
public static bool VerifySignatureData(byte[] f, byte[] j, String q, CertificateHandle2 aa)
{
    if (aa.GetKeyType() == 1)
    {
        System.Security.Cryptography.RSAParameters ac = ((System.Security.Cryptography.RSAParameters) (GetPrivateKeyParameters(aa)));
        return CipherFactory.Verify(ac, f, j, RsaOidToHashName(q));
    } else if (aa.GetKeyType() == 2)
    {
        System.Security.Cryptography.DSAParameters ae = ((System.Security.Cryptography.DSAParameters) (GetDsaKeyParameters(aa)));
        DsaSignatureSequence af;
        af = new DsaSignatureSequence();
        // Decoding starts at offset 1 to skip the unused-bits byte. The DER r,s sequence is then
        // rebuilt as the fixed-width r||s form that the verifier expects.
        af.DecodeAt(f, 1);
        // Width per half is the byte length of Q without a leading zero. A 21-byte Q starting with
        // 0x00 gives 20, so the buffer is 40 bytes.
        int ah = ae.Q.Length - ((ae.Q[0] == 0) ? 1 : 0);
        Byte[] ag = new Byte[(ah * 2)];
        if (!CopyFixedWidth(af.r.Content, ag, 0, ah) || !CopyFixedWidth(af.s.Content, ag, ah, ah))
            return false;
        return CipherFactory.Verify(ae, ag, j, "SHA1");
    } else if (aa.GetKeyType() == 3)
    {
        EcPublicParams ai = ((EcPublicParams) (GetEcParameters(aa)));
        ByteBuffer2 aj;
        // EC and Ed signatures are passed on without the first byte. The EC bytes stay in their
        // DER sequence form.
        aj = new ByteBuffer2(f, 1, (f.Length - 1));
        return CipherFactory.Verify(ai, aj.ToArray(), j, EcdsaOidToHashName(q));
    } else if (aa.GetKeyType() == 4)
    {
        EcPublicParams al = ((EcPublicParams) (GetEdParameters(aa)));
        ByteBuffer2 am;
        am = new ByteBuffer2(f, 1, (f.Length - 1));
        return CipherFactory.Verify(al, am.ToArray(), j, null);
    }
    else
        return false;
}
/// <summary>
/// Signs arbitrary data and returns the signature without the BIT STRING prefix byte. The options
/// object, created when null, has its algorithm set to j, and for EdDSA its parameters are marked
/// absent. An unrecognized key type raises MailException 202.
/// </summary>
public static byte[] SignData(byte[] f, String j, AsymmetricKeyPair q, SignOptions aa)
{
    if (aa == null)
        aa = new SignOptions();
    aa.algorithm.Value = j;
    if (q.IsRsa())
    {
        return CipherFactory.Sign(q.GetRsaParameters(), f, RsaOidToHashName(j));
    }
    else if (q.IsDsa())
    {
        Byte[] ae = CipherFactory.Sign(q.GetDsaParameters(), f, "SHA1");
        DsaSignatureSequence af;
        af = new DsaSignatureSequence();
        af.r.Content = StringUtil.SubArray(ae, 0, (ae.Length / 2));
        af.s.Content = StringUtil.SubArray(ae, (ae.Length / 2), (ae.Length / 2));
        return af.Encode();
    }
    else if (q.IsEcdsa())
    {
        Byte[] ah = CipherFactory.Sign(q.GetEcKey(), f, EcdsaOidToHashName(j));
        EcdsaSignatureSequence ai;
        ai = new EcdsaSignatureSequence();
        ai.r.Content = CipherFactory.ToUnsignedInteger(StringUtil.SubArray(ah, 0, (ah.Length / 2)));
        ai.s.Content = CipherFactory.ToUnsignedInteger(StringUtil.SubArray(ah, (ah.Length / 2), (ah.Length / 2)));
        return ai.Encode();
    }
    else if (q.IsEdDsa())
    {
        aa.parameters.SetPresent(false);
        return CipherFactory.Sign(q.GetEdKey(), f, null);
    }
    else
        throw new MailException(202, "Unknown Key type to used to calculate signature");
}
/// <summary>
/// Maps an RSA signature OID to the hash name that CipherFactory uses. Two different OIDs both give
/// SHA1. Any other OID throws CryptographicException.
/// </summary>
static String RsaOidToHashName(String f)
{
    if (f.Equals("1.2.840.113549.1.1.2")) {                                                                                                        return "MD2";
    }
    else if (f.Equals("1.2.840.113549.1.1.4")) {                                                                                                   return "MD5";
    }
    else if (f.Equals("1.2.840.113549.1.1.5") || f.Equals("1.3.14.3.2.29")) {                                                                      return "SHA1";
    }
    else if (f.Equals("1.2.840.113549.1.1.11")) {                                                                                                  return "SHA256";
    }
    else if (f.Equals("1.2.840.113549.1.1.12")) {                                                                                                  return "SHA384";
    }
    else if (f.Equals("1.2.840.113549.1.1.13")) {                                                                                                  return "SHA512";
    }
    else if (f.Equals("1.2.840.113549.1.1.14")) {                                                                                                  return "SHA224";
    }
    else {                                                                                                                                        System.Security.Cryptography.CryptographicException l;
        l = new System.Security.Cryptography.CryptographicException("Unsupported hash.");
        throw l;
    }
}
/// <summary>
/// Maps an ECDSA signature OID to its hash name. An unknown OID throws CryptographicException.
/// </summary>
static String EcdsaOidToHashName(String f)
{
    if (f.Equals("1.2.840.10045.4.1")) {                                                                                                        return "SHA1";
    }
    else if (f.Equals("1.2.840.10045.4.3.2")) {                                                                                                   return "SHA256";
    }
    else if (f.Equals("1.2.840.10045.4.3.3")) {                                                                                                      return "SHA384";
    }
    else if (f.Equals("1.2.840.10045.4.3.4")) {                                                                                                  return "SHA512";
    }
    else if (f.Equals("1.2.840.10045.4.3.1")) {                                                                                                  return "SHA224";
    }
    else {                                                                                                                                        System.Security.Cryptography.CryptographicException l;
        l = new System.Security.Cryptography.CryptographicException("Unsupported hash.");
        throw l;
    }
}
/// <summary>
/// Groups curve codes into three signature OIDs, which EcdsaOidToHashName maps to SHA256, SHA384
/// and SHA512 in the order listed. Codes not listed throw.
/// </summary>
static String EcdsaSignatureOid(int f)
{
    switch (f)
    {
        case 0: case 10: case 9: case 8: case 7: case 11: case 12: case 13: case 14: case 18: case 19: case 20: case 21:
            return "1.2.840.10045.4.3.2";
        case 1: case 15: case 22: case 16: case 23:
            return "1.2.840.10045.4.3.3";
        case 2: case 17: case 24:
            return "1.2.840.10045.4.3.4";
    }
    throw new System.Security.Cryptography.CryptographicException("Unsupported algorithm.");
}
public static
String HashNameToOid(String f)
{
    // A null or empty name falls back to the OID that RsaOidToHashName maps to SHA1.
    if (f == null || f.Length <= 0)
    {
        return "1.2.840.113549.1.1.5";
    }
    else
    {
        // Matching is by substring on the upper-cased name, in order. For example "sha-256"
        // becomes "SHA-256" and gives the OID ending .11. A name matching none of them, such as an
        // OID already, is returned unchanged.
        String g = f.ToUpper(CultureInfo.InvariantCulture);
        if ((g.IndexOf("MD2", StringComparison.Ordinal) >= 0))
        {
            return "1.2.840.113549.1.1.2";
        }
        else if ((g.IndexOf("MD5", StringComparison.Ordinal) >= 0))
        {
            return "1.2.840.113549.1.1.4";
        }
        else if ((g.IndexOf("SHA1", StringComparison.Ordinal) >= 0) || (g.IndexOf("SHA-1", StringComparison.Ordinal) >= 0))
        {
            return "1.2.840.113549.1.1.5";
        }
        else if ((g.IndexOf("SHA256", StringComparison.Ordinal) >= 0) || (g.IndexOf("SHA-256", StringComparison.Ordinal) >= 0))
        {
            return "1.2.840.113549.1.1.11";
        }
        else if ((g.IndexOf("SHA384", StringComparison.Ordinal) >= 0) || (g.IndexOf("SHA-384", StringComparison.Ordinal) >= 0))
        {
            return "1.2.840.113549.1.1.12";
        }
        else if ((g.IndexOf("SHA512", StringComparison.Ordinal) >= 0) || (g.IndexOf("SHA-512", StringComparison.Ordinal) >= 0))
        {
            return "1.2.840.113549.1.1.13";
        }
        else if ((g.IndexOf("SHA224", StringComparison.Ordinal) >= 0) || (g.IndexOf("SHA-224", StringComparison.Ordinal) >= 0))
        {
            return "1.2.840.113549.1.1.14";
        }
        else
        {
            return f;
        }
    }
}
/// <summary>
/// f is the plaintext, j the PBE algorithm OID, q the salt, aa the iteration count and ab the
/// password. The OID sets the key length in bits, and its last arc picks the cipher: .1/.2 for RC4,
/// .3/.4 for triple DES in CBC mode, .5/.6 for RC2. An unlisted OID derives a 40-bit key and
/// returns empty bytes.
/// </summary>
static byte[] EncryptWithPbe(byte[] f, String j, byte[] q, int aa, String ab)
{
    int ac = 40;
    if (j.Equals("1.2.840.113549.1.12.1.1")){
        ac = 128;
    }
    else if (j.Equals("1.2.840.113549.1.12.1.2")){
        ac = 40;
    }
    else if (j.Equals("1.2.840.113549.1.12.1.3")){
        ac = 192;
    }
    else if (j.Equals("1.2.840.113549.1.12.1.4")){
        ac = 128;
    }
    else if (j.Equals("1.2.840.113549.1.12.1.5")){
        ac = 128;
    }
    else if (j.Equals("1.2.840.113549.1.12.1.6")){
        ac = 40;
    }
    Pkcs12KeyDerivation ad;
    ad = new Pkcs12KeyDerivation();
    ad.SetSalt(q);
    ad.SetHashAlgorithm("SHA1");
    ad.SetPassword(ab);
    try
    {
        // Key bytes are bits/8, so 192 bits gives 24 bytes for triple DES. The IV is always 8
        // bytes, which is one block for both DES and RC2.
        byte[] ak = ad.DeriveKey(aa, ac / 8);
        byte[] al = ad.DeriveIv(aa, 8);
        if (j.Equals("1.2.840.113549.1.12.1.1") || j.Equals("1.2.840.113549.1.12.1.2"))
        {
            if (Defaults.FipsMode)
                throw new MailException(271, "Cannot open certificate store: RC4 is not supported in FIPS compliance mode.");
            return Rc4Unsupported.Encrypt(f, ak);
        }
        else if (j.Equals("1.2.840.113549.1.12.1.3") || j.Equals("1.2.840.113549.1.12.1.4"))
        {
            System.Security.Cryptography.SymmetricAlgorithm @as = CipherFactory.CreateSymmetricAlgorithm("tripledes");
            CipherFactory.SetCipherMode(@as, System.Security.Cryptography.CipherMode.CBC);
            CipherFactory.SetPadding(@as, System.Security.Cryptography.PaddingMode.PKCS7);
            System.Security.Cryptography.ICryptoTransform at = @as.CreateEncryptor(ak, al);
            return at.TransformFinalBlock(f, 0, f.Length);
        }
        else if (j.Equals("1.2.840.113549.1.12.1.5") || j.Equals("1.2.840.113549.1.12.1.6"))
        {
            if (Defaults.FipsMode)
                throw new MailException(271, "Cannot open certificate store: RC2 is not supported in FIPS compliance mode.");
            return Rc2Encryptor.EncryptRc2(f, ak, al, ac);
        }
        return Defaults.EmptyBytes;
    }
    catch (MailException e)
    {
        throw new MailException(271, e.GetMessage());
    }
    catch (Exception)
    {
        throw new MailException(271, "Cannot open certificate store: The specified password is not correct.");
    }
}
/// <summary>
/// Prepends a zero byte when the top bit is set, so the bytes read as a positive DER INTEGER. For
/// example 80 01 becomes 00 80 01. Input must be non-empty because f[0] is read.
/// </summary>
static byte[] EnsurePositiveInteger(byte[] f)
{
    if (f[0] >= 128) {
        byte[] q = new Byte[(f.Length + 1)];
        System.Array.Copy(f, 0, q, 1, f.Length);
        return q;
    }
    return f;
}
/// <summary>
/// Copies src right-aligned into n bytes at dst[off]. Leading zeros are stripped only while more
/// than n bytes remain, and the result is false if the value still exceeds n. For example, with
/// n=2, src 00 A1 B2 copies A1 B2, and src 05 goes to the second byte while the first keeps its
/// zero.
/// </summary>
private static bool CopyFixedWidth(byte[] src, byte[] dst, int off, int n)
{
    int i = 0;
    while (i < src.Length - n && src[i] == 0)
        i++;
    int len = src.Length - i;
    if (len > n)
        return false;
    System.Array.Copy(src, i, dst, off + n - len, len);
    return true;
}
/// <summary>
/// Wraps a certificate in a certificate-type value and a safe bag with fixed OIDs, then appends it
/// to f. The optional attribute j is added to the bag only when non-null.
/// </summary>
static void AddCertificateBag(SafeBagList2 f, Attribute3 j, CertificateData q)
{
    AttributeTypeValue aa;
    aa = new AttributeTypeValue();
    aa.certId.Value = "1.2.840.113549.1.9.22.1";
    aa.certValue.Inner = q;
    SafeBag2 ab;
    ab = new SafeBag2();
    ab.bagId.Value = "1.2.840.113549.1.12.10.1.3";
    ab.bagValue.Inner = aa;
    if (j != null)
    {
        ab.bagAttributes.Add(j);
    }
    f.Add(ab);
}
/// <summary>
/// Derives a 20-byte MAC key from the salt and password with one iteration, then computes HMAC-SHA1
/// over f. Any failure is reported as a wrong password with code 222.
/// </summary>
static byte[] ComputeMac(byte[] f, byte[] j, String q)
{
    Pkcs12KeyDerivation aa;
    aa = new Pkcs12KeyDerivation();
    aa.SetSalt(j);
    aa.SetHashAlgorithm("SHA1");
    aa.SetPassword(q);
    try
    {
        byte[] ab = aa.DeriveMacKey(1, 20);
        System.Security.Cryptography.KeyedHashAlgorithm ac = CipherFactory.CreateHmac("HMACSHA1");
        CipherFactory.SetHmacKey(ac, ab);
        return ac.ComputeHash(f);
    }
    catch (Exception e)
    {
        throw new MailException(222, "The specified password is not correct.");
    }
}
/// <summary>
/// Consumes and returns the next DN token from f after skipping leading whitespace. A token is a
/// lone '=' or ',', a double-quoted string with its quotes, or an unquoted run up to the next
/// unescaped ',' or '='. A backslash skips the character after it. An empty buffer or an
/// unterminated quote returns null.
/// </summary>
static String ReadDnToken(TextBuffer3 f)
{
    TextBuffer3 j;
    j = new TextBuffer3();
    f.TrimStart();
    if (f.GetLength() == 0)
        return null;
    if (f.CharAt(0) == '=' || f.CharAt(0) == ',')
    {
        j.Assign(f);
        j.Slice(0, 1);
        f.RemoveStart(1);
        return j.GetText();
    }
    else if (f.CharAt(0) == '"')
    {
        int ac = 1;
        while (ac < f.GetLength())
        {
            if (f.CharAt(ac) == '\\')
            {
                ac = ac + 2;
                continue;
            }
            if (f.CharAt(ac) == '"')
            {
                j.Assign(f);
                j.Slice(0, ac + 1);
                f.RemoveStart(ac + 1);
                return j.GetText();
            }
            ac++;
        }
        return null;
    }
    else
    {
        // Unquoted values keep trailing spaces. In "CN=Bob ,O=X" the value token is "Bob ".
        int ag = 0;
        while (ag < f.GetLength())
        {
            if (f.CharAt(ag) == '\\')
            {
                ag = ag + 2;
                continue;
            }
            if (f.CharAt(ag) == ',' || f.CharAt(ag) == '=')
            {
                j.Assign(f);
                j.Slice(0, ag);
                f.RemoveStart(ag);
                return j.GetText();
            }
            ag++;
        }
        j.Assign(f);
        f.Clear();
        return j.GetText();
    }
}
/// <summary>
/// Puts a DN into a comparable form: keys upper-cased and aliased, "#hex" values decoded, pairs
/// sorted by key and then value with ordinal order, and all joined with "," and no spaces. For
/// example "O=Acme, CN=Bob" becomes "CN=Bob,O=Acme". Input that does not parse as key=value pairs,
/// and any exception, give back the input unchanged.
/// </summary>
public static String NormalizeDistinguishedName(String f)
{
    String j = "";
    try
    {
        ObjectList q;
        q = new ObjectList();
        ObjectList aa;
        aa = new ObjectList();
        TextBuffer3 ab;
        ab = new TextBuffer3();
        ab.SetText(f);
        while (ab.GetLength() > 0)
        {
            String ac = ReadDnToken(ab);
            String ad = ReadDnToken(ab);
            if (ad == null)
                return f;
            if (!ad.Equals("="))
                return f;
            ad = ReadDnToken(ab);
            // An "OID." prefix is dropped only when the rest is a valid dotted OID. A known OID is
            // then replaced by its name, so the same attribute written either way normalizes
            // alike.
            if (ac.ToUpper(CultureInfo.InvariantCulture).StartsWith("OID.", StringComparison.Ordinal))
            {
                if (IsOidString(StringUtil.SubstringFrom(ac, 4)))
                    ac = StringUtil.SubstringFrom(ac, 4);
            }
            if (IsOidString(ac))
            {
                if (OidNameMap.ContainsKey(ac))
                    ac = GetOidName(ac);
            }
            q.Add(ac.ToUpper(CultureInfo.InvariantCulture));
            aa.Add(ad);
            String ae = ReadDnToken(ab);
            if (ae == null && ab.GetLength() == 0)
            {
                break;
            }
            if (!ae.Equals(","))
                return f;
        }
        for (int am = 0; am < q.Count; am++)
        {
            if (q[am].Equals("S"))
                q.SetAt("ST", am);
            if (q[am].Equals("EMAIL"))
                q.SetAt("E", am);
            if (q[am].Equals("EMAILADDRESS"))
                q.SetAt("E", am);
            if (q[am].Equals("TITLE"))
                q.SetAt("T", am);
            // A value starting with '#' is hex of a DER element. It is decoded and formatted as
            // text so that it compares equal to the plain-text form.
            if (((String) aa[am]).StartsWith("#", StringComparison.Ordinal))
            {
                String av = StringUtil.SubstringFrom((String) aa[am], 1);
                Asn1Element aw;
                aw = new Asn1Element();
                aw.SetTagged(false);
                aw.Decode(StringUtil.FromHex(av));
                av = FormatAttributeValue(aw);
                aa.SetAt(av, am);
            }
        }
        // Bubble sort that keeps q and aa in step. Each pass moves the smallest remaining
        // key/value pair to position az.
        for (int az = 0; az < q.Count; az++)
        {
            for (int bc = q.Count - 1; bc > az; bc--)
            {
                String be = (String) q[bc - 1];
                String bg = (String) q[bc];
                String bj = (String) aa[bc - 1];
                String bp = (String) aa[bc];
                if (String.Compare(be, bg, StringComparison.Ordinal) > 0 || (String.Compare(be, bg, StringComparison.Ordinal) == 0 && String.Compare(bj, bp, StringComparison.Ordinal) > 0))
                {
                    q.SetAt(bg, bc - 1);
                    aa.SetAt(bp, bc - 1);
                    q.SetAt(be, bc);
                    aa.SetAt(bj, bc);
                }
            }
        }
        for (int bw = 0; bw < q.Count; bw++)
        {
            if (j.Length > 0)
                j = j + ",";
            j = j + q[bw] + "=" + aa[bw];
        }
    }
    catch (Exception e)
    {
        j = f;
    }
    return j;
}
/// <summary>
/// Tries a plain substring test first. If it fails, both DNs are normalized and tested again, which
/// makes the test independent of RDN order, spacing and aliases.
/// </summary>
public static bool DistinguishedNameContains(String f, String j)
{
    if (j.IndexOf(f, StringComparison.Ordinal) >= 0)
        return true;
    f = NormalizeDistinguishedName(f);
    j = NormalizeDistinguishedName(j);
    return j.IndexOf(f, StringComparison.Ordinal) >= 0;
}
public static bool IsOidString(String f)
{
    int j = 0;
    int q = 0;
    for (int aa = 0; aa < f.Length; aa++)
    {
        char ab = f[aa];
        if (ab >= '0' && ab <= '9')
        {
            j++;
        }
        else if (ab == '.')
        {
            if (j == 0)
                return false;
            j = 0;
            q++;
        }
        else
        {
            return false;
        }
    }
    return (q > 0 && j > 0);
}
/// <summary>
/// Returns fixed display names for the listed signature OIDs and hands any other OID to
/// GetAlgorithmName.
/// </summary>
public static String OidToSignatureName(String f)
{
    if (f.Equals("1.3.14.3.2.29"))
    {
        return "sha1RSA";
    }
    else if (f.Equals("1.2.840.113549.1.1.5"))
    {
        return "RSA_SHA1RSA";
    }
    else if (f.Equals("1.2.840.10040.4.3"))
    {
        return "DATA_STRUCTURE";
    }
    else if (f.Equals("1.2.840.113549.1.1.4"))
    {
        return "RSA_MD5";
    }
    else if (f.Equals("1.2.840.10045.4.1"))
    {
        return "ECDSA_SHA1";
    }
    else if (f.Equals("1.2.840.10045.4.3.1"))
    {
        return "ECDSA_SHA224";
    }
    else if (f.Equals("1.2.840.10045.4.3.2"))
    {
        return "ECDSA_SHA256";
    }
    else if (f.Equals("1.2.840.10045.4.3.3"))
    {
        return "ECDSA_SHA384";
    }
    else if (f.Equals("1.2.840.10045.4.3.4"))
    {
        return "ECDSA_SHA512";
    }
    else if (f.Equals("1.3.101.112") || f.Equals("1.3.101.113"))
    {
        return "EdDSA";
    }
    else if (f.Equals("1.2.840.113549.1.1.10"))
    {
        return "RSASSA_PSS";
    }
    return GetAlgorithmName(f);
}
}
}
