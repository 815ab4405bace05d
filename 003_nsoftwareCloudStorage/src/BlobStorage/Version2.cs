// The certificate helper's code calls a certificate's version INTEGER Version2.
global using Version2 = BlobStorage.AlgorithmIdentifier;
