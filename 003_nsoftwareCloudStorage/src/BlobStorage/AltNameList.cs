// AltNameList is the async certificate store manager's (CertStoreManager) name of the subject alternative names
// GeneralNames (GeneralNames.cs): one class, known by both names.
global using AltNameList = BlobStorage.GeneralNames;
