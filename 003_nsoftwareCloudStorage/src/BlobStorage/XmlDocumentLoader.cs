/*
 * Rebuilds an XML node tree from a compact binary format and holds the default settings of an XML
 * declaration. The loader checks a two-byte signature, then reads each node depth first as name,
 * namespace URI, user data, an attribute list and a child count, and hands the finished root to
 * the XmlChars context. Each string is a four-byte length followed by that many bytes, and every
 * count is such a four-byte integer. Prefix and URI pairs seen while reading collect in one list
 * on the loader, and every node built gets that same list.
 */
namespace  BlobStorage {
using System;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Resources;
using System.IO;


    internal sealed class XmlDocumentLoader {
        public async System.Threading.Tasks.Task LoadFromFileAsync(XmlChars context, string filePath) {
            BodyStream stream = null;
            try {
                stream = (BodyStream)FileInfoHelper.S(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
            }
            catch (System.Exception exc) {
                throw new MailException(exc);
            }
            // Passing true makes the loader responsible for releasing the stream in
            // LoadDocumentAsync's finally block.
            await this.LoadDocumentAsync(context, stream, true);
        }
        public async System.Threading.Tasks.Task LoadDocumentAsync(XmlChars context, BodyStream stream, bool disposeStream) {
            try{
                // The signature is checked before ClearDocument, so a file that fails the check
                // leaves the context's current document in place.
                await this.ReadSignatureAsync(stream);
                context.ClearDocument();
                context.SetBuildDom(true);
                XmlChars target;
                target = context;
                XPathNode root;
                root = await this.ReadNodeAsync(stream, context, null);
                target.SetDocument(root);
            }
            catch (System.Exception exc) {
                // Every failure, including the MailException 204 from ReadSignatureAsync and the
                // EndOfStreamException from ReadIntAsync, is wrapped in a new MailException.
                throw new MailException(exc);
            }
            finally {
                if (disposeStream && stream != null) {
                    try {
                        stream.qv();
                    }
                    catch (System.IO.IOException) {
                    }
                }
            }
        }
        private async System.Threading.Tasks.Task ReadSignatureAsync(BodyStream stream) {
            byte[] signature = new byte [2];
            int count;
            bool valid;
            count = await stream.a(signature, 0, signature.Length);
            // The call must return exactly two bytes, 0x7 then 0x2; anything else, including a
            // shorter result, raises error 204.
            valid = count == signature.Length;
            if (valid) valid = signature[0] == 0x7 && signature[1] == 0x2;
            if (!valid) throw new MailException(204, "Invalid signature found in file");
        }
        private async System.Threading.Tasks.Task<XPathNode> ReadNodeAsync(BodyStream stream, XmlChars context, XPathNode parent) {
            string rawName;
            rawName = await this.ReadStringAsync(stream);
            string namespaceUri;
            namespaceUri = (await this.ReadStringAsync(stream));
            QualifiedName name;
            name = this.CreateQualifiedName(context, rawName, namespaceUri);
            string userData;
            userData = (await this.ReadStringAsync(stream));
            ObjectList attributes;
            attributes = await this.ReadAttributesAsync(stream, context);
            XPathNode node;
            // Every node is given the loader's shared namespaces list rather than a list of its
            // own.
            node = new XPathNode(parent, name, attributes, this.namespaces, 0, 0);
            node.UserData += userData;
            int childCount;
            childCount = await this.ReadIntAsync(stream);
            int i;
            // The recursion goes as deep as the stored tree, and children are appended in the
            // order they appear in the stream.
            for (i = 0;i < childCount;i ++) {
                XPathNode child;
                child = await this.ReadNodeAsync(stream, context, node);
                node.AppendChild(child);
            }
            return node;
        }
        private async System.Threading.Tasks.Task<ObjectList> ReadAttributesAsync(BodyStream stream, XmlChars context) {
            int count;
            count = await this.ReadIntAsync(stream);
            ObjectList list;
            list = new ObjectList(count);
            int i;
            for (i = 0;i < count;i ++) {
                list.Add((object)(await this.ReadAttributeAsync(stream, context)));
            }
            return list;
        }
        private async System.Threading.Tasks.Task<NamespaceDeclaration> ReadAttributeAsync(BodyStream stream, XmlChars context) {
            string rawName;
            rawName = await this.ReadStringAsync(stream);
            string namespaceUri;
            namespaceUri = (await this.ReadStringAsync(stream));
            QualifiedName name;
            name = this.CreateQualifiedName(context, rawName, namespaceUri);
            string value;
            value = (await this.ReadStringAsync(stream));
            // Attribute values are kept as NamespaceDeclaration objects built from the parsed name
            // and the value string.
            return (new NamespaceDeclaration(name.K, name.H, name.ivb, value));
        }
        private QualifiedName CreateQualifiedName(XmlChars context, string rawName, string namespaceUri) {
            string localName;
            localName = rawName;
            int i;
            i = rawName.IndexOf(':');
            string prefix;
            prefix = "";
            // A colon at index 0 does not count as a prefix separator: ":a" keeps an empty prefix
            // and ":a" as its local name. For "x:item" the prefix is "x" and the local name
            // "item".
            if (i > 0) {
                prefix = ByteSlicer.Slice(rawName, 0, i);
                localName = ByteSlicer.SubstringFrom(rawName, i + 1);
            }
            // The pair is registered even when the prefix is empty.
            RegisterNamespace(prefix, namespaceUri);
            return new QualifiedName(prefix, localName, namespaceUri, rawName);
        }
        private async System.Threading.Tasks.Task<string> ReadStringAsync(BodyStream stream) {
            int length;
            length = await this.ReadIntAsync(stream);
            // A zero length returns "" without reading any further bytes.
            if (length == 0) {
                return "";
            }
            byte[] data;
            data = new byte [length];
            // Only as many bytes as this call returns are decoded, so a short result yields a
            // shorter string rather than an error.
            length = await stream.a(data, 0, length);
            return (ByteSlicer.GetDefaultString(data, 0, length));
        }
        /// <summary>
        /// Reused by every ReadIntAsync call, which works because each read is awaited before the
        /// next one starts.
        /// </summary>
        private byte[] intBuffer = new byte [4];
        private ObjectList namespaces = new ObjectList();
        private async System.Threading.Tasks.Task<int> ReadIntAsync(BodyStream stream) {
            // Anything other than four bytes raises EndOfStreamException.
            if (await stream.a(this.intBuffer, 0, 4) != 4) throw new System.IO.EndOfStreamException();
            return (StringUtil.ReadBigEndianInt(this.intBuffer, 0, 4));
        }
        private void RegisterNamespace(string prefix, string namespaceUri) {
            for (int i = 0; i < namespaces.Count; i ++) {
                XmlAttribute existing;
                existing = (XmlAttribute)namespaces[i];
                // A pair is skipped only when both the prefix and the URI match an existing entry,
                // so one prefix can appear with several URIs.
                if (prefix.Equals(existing.GetNewLine()) && namespaceUri.Equals(existing.GetValue())) return;
            }
            namespaces.Add((Object)new XmlAttribute(namespaceUri, prefix));
        }
    }
    /// <summary>
    /// Holds XML declaration settings that start as version "1.0", encoding "utf-8" and standalone
    /// true; no setters appear here, so Reset only restores these values.
    /// </summary>
    internal sealed class XmlDeclaration : CloneableBase {
        private string version = "1.0";
        private string encoding = "utf-8";
        private bool standalone = true;
        public XmlDeclaration() {
        }
        public void Reset() {
            version = "1.0";
            encoding = "utf-8";
            standalone = true;
        }
        public string GetVersion() {
            return version;
        }
        public string GetEncoding() {
            return encoding;
        }
        public bool GetStandalone() {
            return standalone;
        }
        public bool HasEmptyVersion() {
            return version.Length <= 0;
        }
        public override Object Clone() {
            // MemberwiseClone copies the two string references and the flag into a new object.
            return MemberwiseClone();
        }
    }
}
