/*
 * Turns a list of tokens into text lines. Callers set the delimiters, add tokens in document
 * order, then call Construct. Construct buffers the current line, writes it out when a token ends
 * it, and joins list values with the list delimiter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace EldaRix.TextFile.Structured {

public class StructuredTextWriter : StreamWriter {
protected String BlockLabelStartDelimiter;
protected String BlockLabelEndDelimiter;
protected String LineCommentDelimiter;
protected String ListDelimiter;
protected String AttributeDelimiter;

public LinkedList<StructuredTextToken> Tokens;

public StructuredTextWriter(Stream s) : base(s, Encoding.Default) { Reset(); }
public StructuredTextWriter(String s) : base(s, false, Encoding.Default) { Reset(); }

public void Reset() {
 BlockLabelStartDelimiter = "[";
 BlockLabelEndDelimiter = "]";
 LineCommentDelimiter = "# ";
 ListDelimiter = ", ";
 AttributeDelimiter = " = ";
 Tokens = new LinkedList<StructuredTextToken>();
}//Reset

public void SetBlockLabelDeimiters ( String start, String end ) {
 BlockLabelStartDelimiter = start;
 BlockLabelEndDelimiter = end;
}

public void SetCommentDelimiter ( String comment ) {
 LineCommentDelimiter = comment;
}

public void SetListDelimiter ( String list ) {
 ListDelimiter = list;
}

public void SetAttributeDelimiter ( String attrib, Boolean listsallowed ) {
 AttributeDelimiter = attrib;
}

public void Add ( StructuredTextTokenType type, String content ) {
 Tokens.AddLast(new StructuredTextToken(type, content));
}

public void Add ( StructuredTextToken token ) {
 Tokens.AddLast(token);
}

/// <summary>
/// Labels, comments and unstructured text first flush any half-built line and are then written as
/// lines of their own. An attribute label starts a new line that the following values extend. With
/// the default delimiters, AttributeLabel "Size", Value "1", LastValue "2" gives "Size = 1, 2".
/// </summary>
public void Construct () {
 String line = "";
 Boolean output = false;
 for ( LinkedListNode<StructuredTextToken> token = Tokens.First; token != null; token = token.Next ) {
  switch (token.Value.Type) {
   case StructuredTextTokenType.BlockLabel:
   case StructuredTextTokenType.StartBlockLabel:
   // End labels use the same delimiters as start labels, so "[END]" is written like any other
   // block label.
   case StructuredTextTokenType.EndBlockLabel:
    if (line != "") WriteLine(line);
    line = BlockLabelStartDelimiter + token.Value.Content + BlockLabelEndDelimiter;
    output = true;
   break;
   case StructuredTextTokenType.AttributeLabel:
    if (line != "") WriteLine(line);
    line = token.Value.Content + AttributeDelimiter;
    output = false;
   break;
   case StructuredTextTokenType.Value:
    // A null content or delimiter adds nothing, because string concatenation treats null as empty.
    // In comma mode the null block delimiters likewise leave a label as its bare text.
    line += token.Value.Content;
    line += ListDelimiter;
    output = false;
   break;
   case StructuredTextTokenType.LastValue:
    line += token.Value.Content;
    output = true;
   break;
   case StructuredTextTokenType.Comment:
    if (line != "") WriteLine(line);
    line = LineCommentDelimiter + token.Value.Content;
    output = true;
   break;
   default:
    // None = unstructured text.
    if (line != "") WriteLine(line);
    line = token.Value.Content;
    output = true;
   break;
  }//switch
  if (output) {
   WriteLine(line);
   output = false;
   line = "";
  }//if (output)
 }//for (tokens)
 // Writes a line still pending at the end, such as values with no closing LastValue, including the
 // trailing delimiter.
 if (line != "") {
  if (line != null) WriteLine(line);
 }
}//Construct

}//StructuredTextWriter

}//EldaRix.TextFile.Structured
