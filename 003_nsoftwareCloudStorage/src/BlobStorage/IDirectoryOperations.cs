/*
 * Callbacks for markup parsing: XML declaration, doctype, elements, attributes, character data,
 * CDATA, comments, entities, processing instructions, notices, warnings and errors.
 */
namespace BlobStorage
{
	internal interface IDirectoryOperations
	{
		void RaiseComment(string text);
		void RaiseNotice(string text);
		void RaiseDocType(string name, string publicId, string systemId, bool internalSubset);
		void RaiseProcessingInstruction(string text);
		void RaiseError(int errorCode, string description);
		/// <summary>
		/// attributes arrives as a string array, while RaiseAttribute reports one name and value
		/// pair.
		/// </summary>
		void RaiseElement(string name, string[] attributes);
		void RaiseEntity(string name);
		void RaiseEndElement(string name);
		void RaiseCData(string text);
		void RaiseWarning(string code, string description);
		void RaiseXmlDeclaration(string version, string encoding, string standalone, bool present);
		void RaiseAttribute(string name, string value);
		void RaiseCharacters(string text);
	}
}
