// The certificate helper's code calls the ECDSA signature sequence EcdsaSignatureEncoder.
global using EcdsaSignatureEncoder = BlobStorage.EcdsaSignatureSequence;
