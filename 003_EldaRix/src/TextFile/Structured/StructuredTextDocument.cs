/*
 * Loads and saves a whole structured text file. Read sets a token reader's delimiters from the
 * document type and from the registered start and end label pairs, and has it split the stream
 * into tokens. It then builds the element tree from the first token under a fresh Root and Errors.
 * Write sets up a writer the same way, lets the tree add its tokens, then has the writer turn them
 * into lines. SetDocumentType and AddClosedBlockLabels must be called before Read to affect
 * parsing.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace EldaRix.TextFile.Structured {
public class StructuredTextDocument { 
protected StructuredTextElement Root;
protected StructuredTextType     Type;
/// <summary>
/// Paired by position with EndBlockLabels: both lists grow together, so the nth start label belongs
/// with the nth end label.
/// </summary>
protected LinkedList<String>     StartBlockLabels;
protected LinkedList<String>     EndBlockLabels;

public StructuredTextErrorList Errors;

public StructuredTextDocument () {
 Reset();
}//Constructor

public void Reset () {
 Root = null;
 // The default format uses bracketed labels, # comments, = attributes and comma-separated lists.
 Type = StructuredTextType.RentevanInformation;
 StartBlockLabels = new LinkedList<String>();
 EndBlockLabels = new LinkedList<String>();
 Errors = new StructuredTextErrorList();
}//Reset

public void SetDocumentType ( StructuredTextType t ) {
 Type = t;
}//SetDocumentType

/// <summary>
/// Both labels are stored upper-cased. A pair with a null or empty side is dropped, so the two
/// lists stay the same length.
/// </summary>
public void AddClosedBlockLabels ( String start, String end ) {
 if (start == null || end == null) return;
 if (start == "" || end == "") return;
 StartBlockLabels.AddLast(start.ToUpper());
 EndBlockLabels.AddLast(end.ToUpper());
}

/// <summary>
/// Returns false when the file does not exist or cannot be opened; otherwise it returns the stream
/// overload's result.
/// </summary>
public Boolean Read ( String filename, Boolean ignorecomments ) {
 FileStream file;
 if (!File.Exists(filename)) return false;
 try {
  file = File.OpenRead(filename);
 } catch (Exception ex) {
  Type ext = ex.GetType();
  return false;
 }
 Boolean result = Read(file, ignorecomments);
 file.Close();
 return result;
}
/// <summary>
/// Returns true once parsing has run, even if errors were recorded, so callers check Errors for
/// problems. Any earlier Root is replaced.
/// </summary>
public Boolean Read ( Stream file, Boolean ignorecomments ) {
 StructuredTextReader reader;
 try {
  reader = new StructuredTextReader(file);
 } catch (Exception ex) {
  Type ext = ex.GetType();
  return false;
 }
 
 switch (Type) {
  case StructuredTextType.RentevanInformation:
   reader.SetBlockLabelDeimiters("[", "]");
   reader.SetCommentDelimiter("#");
   reader.SetAttributeDelimiter("=", false);
   reader.SetListDelimiters(",", true);
  break;
  case StructuredTextType.CommaSeperatedValue:
   reader.SetBlockLabelDeimiters(null, null);
   reader.SetCommentDelimiter(null);
   reader.SetAttributeDelimiter(null, false);
   reader.SetListDelimiters(",", true);
  break;
  case StructuredTextType.TabSeperatedValue:
   reader.SetBlockLabelDeimiters(null, null);
   reader.SetCommentDelimiter(null);
   reader.SetAttributeDelimiter(null, false);
   reader.SetListDelimiters("\t", true);
  break;
 }//switch (Type)

 LinkedListNode<String> n1;
 LinkedListNode<String> n2;
 for ( n1 = StartBlockLabels.First, n2 = EndBlockLabels.First;
       n1 != null && n2 != null;
       n1 = n1.Next, n2 = n2.Next) {
  reader.AddClosedBlockLabels(n1.Value, n2.Value);
 }//for

 reader.SetIgnoreNonData(ignorecomments);
 reader.Deconstruct();
 reader.Close();

 if (reader.Tokens == null) return false; // Empty file.

 // Any non-null value works here. It makes the root treat block labels as child blocks and consume
 // end labels instead of stopping at them.
 String closelabel = "end EC2+++";
 Root = new StructuredTextElement();
 // Errors is replaced on every read that produces tokens, so errors from an earlier read are
 // dropped.
 Errors = new StructuredTextErrorList();

 LinkedListNode<StructuredTextToken> startpos, endpos;
 startpos = endpos = reader.Tokens.First;
 Root.Read(reader, startpos, ref endpos, ref closelabel, Type, Errors);

 return true;
}

/// <summary>
/// File.Create truncates an existing file before writing.
/// </summary>
public Boolean Write ( String filename ) {
 FileStream file;
 try {
  file = File.Create(filename);
 } catch (Exception ex) {
  Type ext = ex.GetType();
  return false;
 }
 Boolean result = Write(file);
 file.Close();
 return result;
}
public Boolean Write ( Stream file ) {
 StructuredTextWriter writer;
 try {
  writer = new StructuredTextWriter(file);
 } catch (Exception ex) {
  Type ext = ex.GetType();
  return false;
 }

 // The output delimiters include spaces, so an attribute is written as "Name = a, b".
 switch (Type) {
  case StructuredTextType.RentevanInformation:
   writer.SetBlockLabelDeimiters("[", "]");
   writer.SetCommentDelimiter("# ");
   writer.SetAttributeDelimiter(" = ", false);
   writer.SetListDelimiter(", ");
  break;
  case StructuredTextType.CommaSeperatedValue:
   writer.SetBlockLabelDeimiters(null, null);
   writer.SetCommentDelimiter(null);
   writer.SetAttributeDelimiter(null, false);
   writer.SetListDelimiter(",");
  break;
  case StructuredTextType.TabSeperatedValue:
   writer.SetBlockLabelDeimiters(null, null);
   writer.SetCommentDelimiter(null);
   writer.SetAttributeDelimiter(null, false);
   writer.SetListDelimiter("\t");
  break;
 }//switch (Type)

 // Without a tree, no tokens are added and false is returned.
 if (Root == null) return false;
 Root.Write(writer, Type);
 writer.Construct();
 writer.Close();

 return true;
}

/// <summary>
/// Creates an empty root on demand, so a document can be built in code and then written.
/// </summary>
public StructuredTextElement GetRoot () {
 if (Root == null) Root = new StructuredTextElement();
 return Root;
}

}//StructuredTextDocument

}//EldaRix.TextFile.Structured
