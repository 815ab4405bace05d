// The certificate helper's code calls the DSA signature sequence DsaSignatureEncoder.
global using DsaSignatureEncoder = BlobStorage.DsaSignatureSequence;
