/*
 * Checks the ASAP2 text reader. Asap2TextDocument.Read takes a stream or a file name and drops
 * comments. It fills Asap2Tokens with classified tokens that carry line numbers. Element problems
 * go to Asap2DocumentErrors, and lexical ones such as an unclosed comment go to DocumentErrors.
 * The three facts cover a mixed sample, an /include whose file is tokenised in place of the
 * include, and quotes inside block comments.
 */
using System.IO;
using System.Linq;
using System.Text;
using EldaRix.TextFile.Annotated;
using Xunit;

namespace EldaRix.Tests.Core
{
    public class Asap2TextTests
    {
        const string Input =
            "/* engine speed channel */\n" +
            "/begin MEASUREMENT ENGINE_SPEED \"Engine speed\"\n" +
            "  UWORD 0x1000 0.5 -40 8000 // limits\n" +
            "/end MEASUREMENT\n" +
            "/begin 12\n" +
            "/* not closed\n";

        [Fact]
        public void Asap2TextIsReadIntoClassifiedTokensWithItsErrors()
        {
            Asap2TextDocument doc = new Asap2TextDocument();
            // Each token prints as line number, colon, type, tab and text. The hex number keeps
            // its digits without the 0x prefix, and the quoted title loses its quotes.
            Assert.True(doc.Read(new MemoryStream(Encoding.ASCII.GetBytes(Input))));

            // Comments are dropped; /begin and /end carry the element name; the quoted text is one literal.
            Assert.Equal(new[]
            {
                "2:StartElement\tMEASUREMENT",
                "2:String\tENGINE_SPEED",
                "2:StringLiteral\tEngine speed",
                "3:String\tUWORD",
                "3:HexNumber\t1000",
                "3:Number\t0.5",
                "3:Number\t-40",
                "3:Number\t8000",
                "4:EndElement\tMEASUREMENT",
            }, doc.Asap2Tokens.Select(e => e.ToString()).ToArray());
            // NumericValue holds the parsed value of each Number token, so 0.5, -40 and 8000 come
            // out as doubles in source order.
            Assert.Equal(new[] { 0.5, -40.0, 8000.0 },
                doc.Asap2Tokens.Where(e => e.Type == Asap2TextTokenType.Number).Select(e => e.NumericValue).ToArray());

            // A /begin without a bare name is an element error; an open comment is reported past the last line.
            Asap2DocumentError error = doc.Asap2DocumentErrors.Single();
            Assert.Equal(Asap2DocumentErrorType.StartOfElementWithoutName, error.Type);
            Assert.Equal(5, error.LineNumber);
            AnnotatedDocumentError comment = doc.DocumentErrors.Single();
            Assert.Equal(AnnotatedDocumentErrorType.CommentNotClosed, comment.Type);
            Assert.Equal(7, comment.LineNumber);

            // Read by file name, the same text gives the same tokens and errors, once each.
            string path = Path.GetTempFileName();
            File.WriteAllText(path, Input);
            Asap2TextDocument byname = new Asap2TextDocument();
            // The same text is written to a temp file so the path overload of Read is exercised as
            // well.
            Assert.True(byname.Read(path));
            File.Delete(path);
            Assert.Equal(doc.Asap2Tokens.Select(e => e.ToString()), byname.Asap2Tokens.Select(e => e.ToString()));
            Assert.Single(byname.Asap2DocumentErrors);
            Assert.Single(byname.DocumentErrors);
        }

        [Fact]
        public void AnIncludedFileGivesItsTokensAndErrorsInPlaceOfTheInclude()
        {
            string path = Path.GetTempFileName();
            // The included file holds a GROUP element line and then a nameless /begin.
            File.WriteAllText(path, "/begin GROUP G\n/begin 12\n");
            Asap2TextDocument doc = new Asap2TextDocument();
            Assert.True(doc.Read(new MemoryStream(Encoding.ASCII.GetBytes("/include \"" + path + "\"\nX\n"))));
            File.Delete(path);

            Assert.Equal(new[] { "1:StartElement\tGROUP", "1:String\tG", "2:String\tX" }, doc.Asap2Tokens.Select(e => e.ToString()).ToArray());
            // The nameless /begin inside the included file is reported through the outer
            // document's error list.
            Assert.Equal(Asap2DocumentErrorType.StartOfElementWithoutName, doc.Asap2DocumentErrors.Single().Type);
        }

        [Fact]
        public void QuotesInsideABlockCommentStayPartOfTheComment()
        {
            Asap2TextDocument doc = new Asap2TextDocument();
            Assert.True(doc.Read(new MemoryStream(Encoding.ASCII.GetBytes(
                "/* a \"quoted\" note */\n/* one \" quote */\n/begin GROUP G\n"))));

            Assert.Equal(new[] { "3:StartElement\tGROUP", "3:String\tG" }, doc.Asap2Tokens.Select(e => e.ToString()).ToArray());
            Assert.Empty(doc.DocumentErrors);
        }
    }
}
