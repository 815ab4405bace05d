using System.ComponentModel;
using BlobStorage;

namespace nsoftware.async.CloudStorage
{
    partial class S3 : System.ComponentModel.Component
    {
    }
}
