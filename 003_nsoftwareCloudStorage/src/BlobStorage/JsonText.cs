using System;
namespace BlobStorage
{
    // the characters of a JSON text as ProcessingEngine reads them, one token at a time
    internal sealed class JsonText
    {
        private string text;
        internal int Position;
        public JsonText(string text)
        {
            this.text = text ?? "" ;
            Position = 0;
        }
        public bool AtEnd()
        {
            return Position >= text.Length;
        }
        public char Peek()
        {
            if (AtEnd()) throw new MailException(101, "Unexpected end of JSON input.");
            return text[Position];
        }
        public char Next()
        {
            char c = Peek();
            Position++;
            return c;
        }
        public void SkipSpace()
        {
            while (Position < text.Length && (text[Position] == ' ' || text[Position] == '\t' || text[Position] == '\r' || text[Position] == '\n')) Position++;
        }
        public void Expect(char c)
        {
            if (Next() != c) throw new MailException(101, "\"" + c + "\" was expected at position " + (Position - 1) + ".");
        }
        // a quoted string: the text between the quotes, escapes kept
        public string ReadString()
        {
            Expect('"');
            int start = Position;
            while (true) {
                char c = Next();
                if (c == '\\') Next();
                else if (c == '"') break;
            }
            return text.Substring(start, Position - start - 1);
        }
        // a number, true, false or null
        public string ReadWord()
        {
            int start = Position;
            while (Position < text.Length && text[Position] != ',' && text[Position] != '}' && text[Position] != ']' && text[Position] != ' ' && text[Position] != '\t' && text[Position] != '\r' && text[Position] != '\n') Position++;
            return text.Substring(start, Position - start);
        }
    }
}
