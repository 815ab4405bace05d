// The certificate helper's code calls the certification request CertificationRequest.
global using CertificationRequest = BlobStorage.CsrResult;
