/*
 * Builds a tree of text elements from a linked list of tokens and writes it back out. A plain
 * element's Read walks the tokens from a start node and, by token type, builds a block, attribute,
 * value list, comment or unstructured line. Each of those constructors consumes its own tokens and
 * moves a shared end node forward. Blocks call Read again for their contents, so nesting follows
 * recursion. Write walks the same tree in order and hands tokens to a writer. The First/Next
 * search methods share one cursor per element, so a Next call continues whichever First search on
 * that element ran last.
 */
using System;
using System.Collections.Generic;

namespace EldaRix.TextFile.Structured {
public class StructuredTextElement : RENTEVANObject {
 /// <summary>
 /// Children in document order. This stays null until Read, Add or one of the Add helpers creates
 /// it, and every method that reads it checks for null first.
 /// </summary>
 protected LinkedList<StructuredTextElement> SubElements;
 /// <summary>
 /// Shared cursor for the First/Next search methods. After a match it points at the node after that
 /// match, and it is null once a search has run off the end.
 /// </summary>
 protected LinkedListNode<StructuredTextElement> Iterator;

 /// <summary>
 /// Source line of the token this element was built from; zero for elements created in code.
 /// </summary>
 public Int32 LineNumber;

 public StructuredTextElement () {
  Reset();
 }//Constructor

 public override void Reset () {
  SubElements = null;
  LineNumber = 0;
  Iterator = null;
 }//Reset

 /// <summary>
 /// Parses tokens from startpos into a new SubElements list until the tokens run out or a label
 /// ends this level. On each pass endpos is first set to the current node, the chosen constructor
 /// moves it past the tokens it used, and the loop resumes there. closelabel decides nesting: when
 /// it is non-null, block labels start child blocks, and an end label is consumed and its text
 /// stored back into closelabel. When it is null, a block or end label returns without being
 /// consumed, so the caller sees it next.
 /// </summary>
 public Boolean Read ( StructuredTextReader reader, LinkedListNode<StructuredTextToken> startpos,
                       ref LinkedListNode<StructuredTextToken> endpos, ref String closelabel,
                       StructuredTextType type, StructuredTextErrorList errors ) {
  // A null reader or start leaves SubElements as it was and reports failure.
  if (reader    == null) return false;
  if (startpos  == null) return false;
  SubElements = new LinkedList<StructuredTextElement>();

  LinkedListNode<StructuredTextToken> pos;
  for ( pos = startpos; pos != null; pos = endpos ) {
   StructuredTextToken token = pos.Value;
   // Every constructor below moves endpos forward by at least one token, which is what advances
   // the for loop.
   endpos = pos;
   switch (token.Type) {
    case StructuredTextTokenType.BlockLabel:
    case StructuredTextTokenType.StartBlockLabel:
     // A level with a close label (the root or a block opened by a start label) takes the block as
     // a child. A level without one, such as a block opened by a plain label, stops here so that
     // the label becomes a sibling in the parent.
     if (closelabel != null) { 
      StructuredTextBlock block = new StructuredTextBlock(reader, pos, ref endpos, type, errors);
      SubElements.AddLast(block);
     } else return true; // Exits recursion
    break;
    case StructuredTextTokenType.EndBlockLabel:
     // Stores the end label actually read and steps past it, so the parent resumes after the
     // closing token. With a null closelabel the token is left for the enclosing level.
     if (closelabel != null) {
      closelabel = token.Content;       
      endpos = endpos.Next;
      // No Add.      
     }
     return true; // Exits recursion
    // The attribute consumes its label token and the value list that follows it.
    case StructuredTextTokenType.AttributeLabel:
    {
      // Create and return an attribute with one or more values
      StructuredTextAttribute attribute = new StructuredTextAttribute(reader, pos, ref endpos, type, errors);
      SubElements.AddLast(attribute);
     break;
    }
    // Values with no attribute label in front of them form a bare list, as in comma or tab
    // separated rows.
    case StructuredTextTokenType.Value:
    case StructuredTextTokenType.LastValue:
    {
     // Create and return a list of values
     StructuredTextList value = new StructuredTextList(reader, pos, ref endpos, type, errors);
     SubElements.AddLast(value);
    }
    break;
    case StructuredTextTokenType.Comment:
    {
     StructuredTextComment comment = new StructuredTextComment(reader, ref endpos, type);
     SubElements.AddLast(comment);
    }
    break;
    // Any other token type, including None, is kept as a line of unstructured text.
    default: // StructuredTextTokenType.None as unstructured text
    {
     UnstructuredText statement = new UnstructuredText(reader, ref endpos, type);
     SubElements.AddLast(statement);
    }
    break;
   }//switch
  }//for
  // Reached when the token list is exhausted; endpos is then null, which also ends the loops of
  // all enclosing levels.
  return true;
 }//Read

 /// <summary>
 /// Writes each child in order. A plain element adds nothing of its own, so the root produces only
 /// its contents. The children's return values are ignored, and an element with no children
 /// succeeds without output.
 /// </summary>
 public virtual Boolean Write ( StructuredTextWriter writer, StructuredTextType type ) {
  if (writer == null) return false;
  if (SubElements == null) return true;

  LinkedListNode<StructuredTextElement> subelement;
  for ( subelement = SubElements.First; subelement != null; subelement = subelement.Next ) {
   subelement.Value.Write(writer, type);
  }//for
  return true;
 }//Write

 /// <summary>
 /// Appends a child, creating the list on first use; a null child is refused with false.
 /// </summary>
 public Boolean Add ( StructuredTextElement subelement ) {
  if (subelement == null) return false;
  if (SubElements == null) SubElements = new LinkedList<StructuredTextElement>();
  SubElements.AddLast(subelement);
  return true;
 }//Add

 public Boolean AddLine ( String text ) {
  UnstructuredText ut = new UnstructuredText(text);
  return Add(ut);
 }//AddLine

 public Boolean AddBlankLine ( ) {
  // Written as a blank line, because the writer's None case outputs its content even when it is
  // empty.
  UnstructuredText ut = new UnstructuredText("");
  return Add(ut);
 }//AddBlankLine

 public Boolean AddComment ( String text ) {
  StructuredTextComment ut = new StructuredTextComment(text);
  return Add(ut);
 }//AddComment

 public Int32 SubElementCount { get {
  if (SubElements == null) return 0;
  return SubElements.Count;
 }}

 /// <summary>
 /// Restarts the shared cursor at the first child and scans for an element whose runtime type
 /// equals t exactly, so subclasses of t do not match. The cursor is left after the match, so
 /// GetNextSubElementOfType continues from there.
 /// </summary>
 public StructuredTextElement GetFirstSubElementOfType ( System.Type t ) {
  if (SubElements == null) return null;
  Iterator = SubElements.First;
  while (Iterator != null)
  {
   StructuredTextElement e;
   e = Iterator.Value;
   Iterator = Iterator.Next;
   if (e.GetType() == t) return e;
  }
  Iterator = null;
  return null;
 }//GetFirstSubElementOfType

 /// <summary>
 /// Continues from the shared cursor without resetting it. Once a search has run off the end, the
 /// cursor is null and this keeps returning null until a First call restarts it.
 /// </summary>
 public StructuredTextElement GetNextSubElementOfType ( System.Type t ) {
  if (SubElements == null) return null;
  while (Iterator != null)
  {
   StructuredTextElement e;
   e = Iterator.Value;
   Iterator = Iterator.Next;
   if (e.GetType() == t) return e;
  }
  Iterator = null;
  return null;
 }//GetNextSubElementOfType

 /// <summary>
 /// Skips open blocks by pulling further blocks through the same cursor, so GetNextClosedBlock
 /// resumes after the returned block.
 /// </summary>
 public StructuredTextBlock GetFirstClosedBlock () {
  StructuredTextBlock block = (StructuredTextBlock)GetFirstSubElementOfType(typeof(StructuredTextBlock));
  while (block != null) {
   if (block.IsClosed) return block;
   block = (StructuredTextBlock)GetNextSubElementOfType(typeof(StructuredTextBlock));
  }
  return null;
 }

 public StructuredTextBlock GetNextClosedBlock () {
  StructuredTextBlock block = (StructuredTextBlock)GetNextSubElementOfType(typeof(StructuredTextBlock));
  while (block != null) {
   if (block.IsClosed) return block;
   block = (StructuredTextBlock)GetNextSubElementOfType(typeof(StructuredTextBlock));
  }
  return null;
 }

 /// <summary>
 /// Combines the closed-block walk with a label test that ignores case. For children open "a",
 /// closed "B" and closed "A", searching for "a" returns the third child; the open block is skipped
 /// even though its label matches.
 /// </summary>
 public StructuredTextBlock GetFirstClosedBlockWithLabel ( String label ) {
  StructuredTextBlock block = GetFirstClosedBlock();
  while (block != null) {
   if (block.HasBlockLabel(label)) return block;
   block = GetNextClosedBlock();
  }
  return null;
 }

 public StructuredTextBlock GetNextClosedBlockWithLabel ( String label ) {
  StructuredTextBlock block = GetNextClosedBlock();
  while (block != null) {
   if (block.HasBlockLabel(label)) return block;
   block = GetNextClosedBlock();
  }
  return null;
 }

 /// <summary>
 /// Returns only blocks whose Closed flag is false, that is blocks made from a plain label or with
 /// the one-argument constructor.
 /// </summary>
 public StructuredTextBlock GetFirstOpenBlock () {
  StructuredTextBlock block = (StructuredTextBlock)GetFirstSubElementOfType(typeof(StructuredTextBlock));
  while (block != null) {
   if (!block.IsClosed) return block;
   block = (StructuredTextBlock)GetNextSubElementOfType(typeof(StructuredTextBlock));
  }
  return null;
 }
 public StructuredTextBlock GetNextOpenBlock () {
  StructuredTextBlock block = (StructuredTextBlock)GetNextSubElementOfType(typeof(StructuredTextBlock));
  while (block != null) {
   if (!block.IsClosed) return block;
   block = (StructuredTextBlock)GetNextSubElementOfType(typeof(StructuredTextBlock));
  }
  return null;
 }
 /// <summary>
 /// Any open block whose label differs is passed over, and the cursor ends after the returned
 /// block.
 /// </summary>
 public StructuredTextBlock GetFirstOpenBlockWithLabel ( String label ) {
  StructuredTextBlock block = GetFirstOpenBlock();
  while (block != null) {
   if (block.HasBlockLabel(label)) return block;
   block = GetNextOpenBlock();
  }
  return null;
 }
 public StructuredTextBlock GetNextOpenBlockWithLabel ( String label ) {
  StructuredTextBlock block = GetNextOpenBlock();
  while (block != null) {
   if (block.HasBlockLabel(label)) return block;
   block = GetNextOpenBlock();
  }
  return null;
 }


 /// <summary>
 /// Attribute lookups use the same cursor, so starting one resets any block or list search in
 /// progress on this element.
 /// </summary>
 public StructuredTextAttribute GetFirstAttribute () {
  return (StructuredTextAttribute)GetFirstSubElementOfType(typeof(StructuredTextAttribute));
 }
 public StructuredTextAttribute GetNextAttribute () {
  return (StructuredTextAttribute)GetNextSubElementOfType(typeof(StructuredTextAttribute));
 }

 /// <summary>
 /// The label match ignores case, so "Size" finds an attribute written as "SIZE".
 /// </summary>
 public StructuredTextAttribute GetFirstAttributeWithLabel ( String label ) {
  StructuredTextAttribute attrib = GetFirstAttribute();
  while (attrib != null) {
   if (attrib.HasLabel(label)) return attrib;
   attrib = GetNextAttribute();
  }
  return null;
 }

 public StructuredTextAttribute GetNextAttributeWithLabel ( String label ) {
  StructuredTextAttribute attrib = GetNextAttribute();
  while (attrib != null) {
   if (attrib.HasLabel(label)) return attrib;
   attrib = GetNextAttribute();
  }
  return null;
 }

 /// <summary>
 /// Only bare value lists count here; the lists held inside attributes are not children and are
 /// never returned.
 /// </summary>
 public StructuredTextList GetFirstList () {
  return (StructuredTextList)GetFirstSubElementOfType(typeof(StructuredTextList));
 }
 public StructuredTextList GetNextList () {
  return (StructuredTextList)GetNextSubElementOfType(typeof(StructuredTextList));
 }

}//StructuredTextElement

/// <summary>
/// A labelled child level. Closed marks a block opened by a start label that expects an end label;
/// an open block ends at the next label of any kind.
/// </summary>
public class StructuredTextBlock : StructuredTextElement {
 protected String BlockLabel;
 /// <summary>
 /// End label text written after the contents. It is taken from the reader at parse time and then
 /// overwritten by the end label actually read.
 /// </summary>
 protected String ClosingBlockLabel;
 protected Boolean Closed;

 public Boolean IsClosed { get { return Closed; } }

 /// <summary>
 /// Open block: written with a plain label and no end label.
 /// </summary>
 public StructuredTextBlock ( String label ) {
  Reset();
  BlockLabel = label;
  ClosingBlockLabel = null;
  Closed = false;
 }

 /// <summary>
 /// Closed block: written between a start label and endlabel.
 /// </summary>
 public StructuredTextBlock ( String label, String endlabel ) {
  Reset();
  BlockLabel = label;
  ClosingBlockLabel = endlabel;
  Closed = true;
 }

 /// <summary>
 /// Consumes the label token, then parses the contents with Read. ClosingBlockLabel is passed by
 /// reference, so the end label that Read meets is stored here. For an open block that value stays
 /// null, so Read stops at the next label and leaves it to the parent.
 /// </summary>
 public StructuredTextBlock ( StructuredTextReader reader, LinkedListNode<StructuredTextToken> start,
                              ref LinkedListNode<StructuredTextToken> end,
                              StructuredTextType type, StructuredTextErrorList errors ) {
  // Should contain All the values between START and END
  // Can contain other blocks as it's a line and the parser can only do one block at a time
  // If another block is to be parsed, return the line as it is, and allow reader to parse it next time around.
  Reset();
  if (reader == null) return;
  if (start    == null) return;
  StructuredTextToken token = start.Value;
  start = start.Next; // Now safe to increment, we are already looking at a value.
  // On any early return below, end already points past the label, so the parent loop moves on
  // rather than reading the label again.
  end = start;
  // A token of the wrong type is logged against its line and leaves the block empty.
  if ((token.Type != StructuredTextTokenType.BlockLabel) && 
      (token.Type != StructuredTextTokenType.StartBlockLabel)) { errors.AddBlockError(token.LineNumber); return; }
  BlockLabel = token.Content;
  LineNumber = token.LineNumber;
  if (token.Type == StructuredTextTokenType.StartBlockLabel) { 
   Closed = true; 
   ClosingBlockLabel = reader.GetClosingBlockLabel(BlockLabel); // This has been read already....
  }//if
  // An empty label is logged, but parsing continues and the block is still built.
  if ((BlockLabel == null) || (BlockLabel == "")) errors.AddBlockLabelEmptyError(token.LineNumber);
  Read(reader, start, ref end, ref ClosingBlockLabel, type, errors);
 }//Constructor

 public override void Reset () {
  base.Reset ();
  BlockLabel = null;
 }//Reset

 /// <summary>
 /// Emits the start or plain label token, then the children through the base class, then the end
 /// label only for a closed block that has one.
 /// </summary>
 public override Boolean Write ( StructuredTextWriter writer, StructuredTextType type ) {
  if (writer == null) return false;
  writer.Add(new StructuredTextToken((Closed) ? 
          StructuredTextTokenType.StartBlockLabel : StructuredTextTokenType.BlockLabel,
          BlockLabel));
  base.Write(writer, type);
  if (Closed && ClosingBlockLabel != null) {
   writer.Add(new StructuredTextToken(StructuredTextTokenType.EndBlockLabel, ClosingBlockLabel));
  }//if
  return true;
 }//Write

 public String GetBlockLabel () { return BlockLabel; }
 /// <summary>
 /// The comparison ignores case; a null label matches only a null BlockLabel.
 /// </summary>
 public Boolean HasBlockLabel ( String label ) { if (String.Compare(label, BlockLabel, true) != 0) return false; return true; }

}//StructuredTextBlock

/// <summary>
/// A label with a list of values. The values live in List rather than SubElements, so Write emits
/// the label and then that list.
/// </summary>
public class StructuredTextAttribute : StructuredTextElement {
 protected String Attribute;
 protected StructuredTextList List;

 public StructuredTextAttribute ( String label ) {
  Reset();
  Attribute = label;
 }
 public StructuredTextAttribute ( String label, String val ) {
  Reset();
  Attribute = label;
  SetValue(val);
 }

 /// <summary>
 /// Consumes the label token and the value list that follows it; the list constructor leaves end
 /// after the list's last value.
 /// </summary>
 public StructuredTextAttribute ( StructuredTextReader reader, 
                                           LinkedListNode<StructuredTextToken> start,
                                           ref LinkedListNode<StructuredTextToken> end,
                                           StructuredTextType type, StructuredTextErrorList errors ) {
  Reset();
  if (reader == null) return;
  if (start    == null) return;
  StructuredTextToken token = start.Value;
  start = start.Next; // Now safe to increment, we are already looking at a value.
  end = start; // Lets at least have a meaningful end.... start...
  // With the wrong token type the attribute keeps no label, and Write then outputs nothing for it.
  if (token.Type != StructuredTextTokenType.AttributeLabel) { errors.AddAttributeError(token.LineNumber); return; }
  Attribute = token.Content;
  LineNumber = token.LineNumber;
  List = new StructuredTextList(reader, start, ref end, type, errors);
 }//Constructor

 public override void Reset () {
  base.Reset();
  Attribute = null;
  List = null;
 }//Reset

 /// <summary>
 /// Refuses an attribute with no label. Without values it still writes a LastValue token with null
 /// content, which the writer turns into a closed line such as "Name = ".
 /// </summary>
 public override Boolean Write ( StructuredTextWriter writer, StructuredTextType type ) {
  if (writer == null) return false;
  if ((Attribute == null) || (Attribute == "")) return false;
  writer.Add(new StructuredTextToken(StructuredTextTokenType.AttributeLabel, Attribute));
  if (List == null) {
   writer.Add(new StructuredTextToken(StructuredTextTokenType.LastValue, null));
  } else {
   List.Write(writer, type);
  }
  return true;
 }//Write

 /// <summary>
 /// Appends to the existing list, unlike the SetValue overloads, which each replace it with a
 /// single value.
 /// </summary>
 public void Add ( String item ) {
  if (List == null) List = new StructuredTextList();
  List.Values.AddLast(item);
 }//Add

 public void SetValue ( String v ) {
  List = new StructuredTextList();
  List.Values.AddLast(v);
 }//SetValue
 public void SetValue ( Boolean v ) {
  List = new StructuredTextList();
  // GetBooleanValue reads these back, comparing with case ignored.
  List.Values.AddLast((v == true) ? "TRUE" : "FALSE");
 }//SetValue
 public void SetValue ( Single v ) {
  List = new StructuredTextList();
  // ToString here and Convert.ToSingle in GetFloatValue both follow the current culture's number
  // format.
  List.Values.AddLast(v.ToString());
 }//SetValue
 public void SetValue ( Double v ) {
  List = new StructuredTextList();
  List.Values.AddLast(v.ToString());
 }//SetValue
 public void SetValue ( Byte v ) {
  List = new StructuredTextList();
  List.Values.AddLast(v.ToString());
 }//SetValue

 public void SetValue ( System.Drawing.Color c ) {
  // Packs red into the low byte and blue into bits 16 to 23, and drops alpha. R=0x12, G=0x34,
  // B=0x56 gives 0x563412 and the text "563412". There are no leading zeros, so pure red gives
  // "FF".
  UInt32 num = ((UInt32)c.B << 16) + ((UInt32)c.G << 8) + c.R; // Windows Colorref.
  List = new StructuredTextList();
  List.Values.AddLast(Convert.ToString((Int64)num, 16).ToUpper());

 }//SetValue

 /// <summary>
 /// The hex text is upper case with no prefix or padding, so 10 gives "A".
 /// </summary>
 public void SetHexValue ( Byte v ) {
  List = new StructuredTextList();
  List.Values.AddLast(Convert.ToString(v, 16).ToUpper());
  }//SetHexValue
 public void SetHexValue ( UInt16 v ) {
  List = new StructuredTextList();
  List.Values.AddLast(Convert.ToString(v, 16).ToUpper());
  }//SetHexValue
 public void SetHexValue ( UInt32 v ) {
  List = new StructuredTextList();
  List.Values.AddLast(Convert.ToString((Int64)v, 16).ToUpper());
  }//SetHexValue
 public void SetHexValue ( UInt64 v ) {
  List = new StructuredTextList();
  // The cast to Int64 keeps the bit pattern, and Convert.ToString writes negative values in two's
  // complement hex. Values above Int64.MaxValue therefore still come out as their 16 hex digits.
  List.Values.AddLast(Convert.ToString((Int64)v, 16).ToUpper());
  }//SetHexValue

 /// <summary>
 /// Returns only the first value of the list, and null when there is no list or it is empty.
 /// </summary>
 public String GetValue () {
  if (List == null) return null; 
  if (List.Values.First == null) return null;
  return List.Values.First.Value;
 }//GetValue

 /// <summary>
 /// A missing value reads as 0. Text that is not a decimal number in range makes Convert throw; for
 /// example "300" overflows a Byte.
 /// </summary>
 public Byte Get8bitValue () {
  String result = GetValue();
  if (result == null) return 0;
  return Convert.ToByte(result, 10);
 }//Get8bitValue

 public UInt16 Get16bitValue () {
  String result = GetValue();
  if (result == null) return 0;
  return Convert.ToUInt16(result, 10);
 }//Get16bitValue

 public UInt32 Get32bitValue () {
  String result = GetValue();
  if (result == null) return 0;
  return Convert.ToUInt32(result, 10);
 }//Get32bitValue

 /// <summary>
 /// Accepts hex digits in either case, which matches the upper-case SetHexValue output.
 /// </summary>
 public UInt64 Get64bitHexValue() {
  String result = GetValue();
  if (result == null) return 0;
  return Convert.ToUInt64(result, 16);
 }//Get64bitHexValue

 public UInt32 Get32bitHexValue() {
  String result = GetValue();
  if (result == null) return 0;
  return Convert.ToUInt32(result, 16);
 }//Get32bitHexValue

 public UInt16 Get16bitHexValue() {
  String result = GetValue();
  if (result == null) return 0;
  return Convert.ToUInt16(result, 16);
 }//Get16bitHexValue

 public Byte Get8bitHexValue() {
  String result = GetValue();
  if (result == null) return 0;
  return Convert.ToByte(result, 16);
 }//Get8bitHexValue
 
 public Single GetFloatValue() {
  String result = GetValue();
  if (result == null) return 0;
  return Convert.ToSingle(result);
 }//GetFloatValue

 public Double GetDoubleValue() {
  String result = GetValue();
  if (result == null) return 0;
  return Convert.ToDouble(result);
 }//GetDoubleValue

 /// <summary>
 /// Only "TRUE" in any case gives true; any other text, including "1", gives false.
 /// </summary>
 public Boolean GetBooleanValue () {
  String result = GetValue();
  if (result == null) return false;
  if (String.Compare(result, "TRUE", true) == 0) return true;
  return false;
 }//GetBooleanValue

 /// <summary>
 /// Reverses SetValue(Color): the low byte is red and bits 16 to 23 are blue. "563412" gives
 /// R=0x12, G=0x34, B=0x56 with full alpha, and a missing value gives black.
 /// </summary>
 public System.Drawing.Color GetBGRColourValue () {
  System.Drawing.Color result;
  UInt32 value = Get32bitHexValue();
  result = System.Drawing.Color.FromArgb((Int32)(value&0xFF), (Int32)((value>>8)&0xFF), (Int32) ((value >> 16) & 0xFF));
  return result;
 }

 public String GetAttributeLabel () { return Attribute; }
 /// <summary>
 /// The comparison ignores case; a null label matches only a null Attribute.
 /// </summary>
 public Boolean HasLabel ( String label ) { if (String.Compare(label, Attribute, true) != 0) return false; return true; }

}//StructuredTextAttribute

/// <summary>
/// An ordered run of value strings written as one line. Reset sets Values to a new list, so it is
/// not null after construction.
/// </summary>
public class StructuredTextList : StructuredTextElement {
 public LinkedList<String> Values;

 public StructuredTextList ( ) {
  Reset();
 }//Constructor

 /// <summary>
 /// Takes Value tokens until a LastValue token, which closes the list and is kept. end moves before
 /// each check, so on a non-value token it is already past that token when the error is logged, and
 /// the caller resumes after it.
 /// </summary>
 public StructuredTextList ( StructuredTextReader reader, LinkedListNode<StructuredTextToken> start, ref LinkedListNode<StructuredTextToken> end,
                             StructuredTextType type, StructuredTextErrorList errors ) {
  Reset();
  if (reader == null) return;
  if (start == null) return;
  end = start;
  while (end != null) {
   StructuredTextToken token = end.Value;
   end = end.Next;
   if ((token.Type != StructuredTextTokenType.Value) &&
       (token.Type != StructuredTextTokenType.LastValue)) { errors.AddListError(token.LineNumber); return; }
   // LineNumber ends as the line of the last token taken.
   LineNumber = token.LineNumber;
   Values.AddLast(token.Content);
   if (token.Type == StructuredTextTokenType.LastValue) return;
  }//while
 }//Constructor

 public override void Reset () {
  base.Reset();
  Values = new LinkedList<String>();
 }//Reset

 /// <summary>
 /// Marks every value but the last as Value and the last as LastValue, so the writer separates them
 /// and then ends the line. For example "a", "b", "c" gives Value a, Value b, LastValue c. An empty
 /// list still writes a null LastValue so that a line is produced.
 /// </summary>
 public override Boolean Write ( StructuredTextWriter writer, StructuredTextType type ) {
  if (writer == null) return false;
  if (Values == null)
  {
   writer.Add(new StructuredTextToken(StructuredTextTokenType.LastValue, null));
   return true;
  }//if
  if (Values.Count == 0)
  {
   writer.Add(new StructuredTextToken(StructuredTextTokenType.LastValue, null));
   return true;
  }//if
  LinkedListNode<String> value;
  for (value = Values.First; value != null; value = value.Next)
  {
   if (value.Next != null) writer.Add(new StructuredTextToken(StructuredTextTokenType.Value, value.Value));
   else writer.Add(new StructuredTextToken(StructuredTextTokenType.LastValue, value.Value));
  }//for
  return true;
 }//Write

}//StructuredTextList

public class StructuredTextComment : StructuredTextElement {

 protected String Comment;
 
 public StructuredTextComment ( String text ) {
  Reset(); Comment = text;
 }//Constructor
 /// <summary>
 /// Takes exactly one token and moves pos past it; the token's type is not checked.
 /// </summary>
 public StructuredTextComment ( StructuredTextReader reader, ref LinkedListNode<StructuredTextToken> pos, StructuredTextType type ) {
  Reset();
  if ((reader == null) || (pos == null)) return;
  StructuredTextToken token = pos.Value;
  pos = pos.Next;
  Comment = token.Content;
  LineNumber = token.LineNumber;
 }//Constructor

 public override void Reset () {
  base.Reset ();
  Comment = null;
 }//Reset

 /// <summary>
 /// The writer adds its comment prefix on output.
 /// </summary>
 public override Boolean Write ( StructuredTextWriter writer, StructuredTextType type ) {
  if (writer == null) return false;
  writer.Add(new StructuredTextToken(StructuredTextTokenType.Comment, Comment));
  return true;
 }//Write

}//StructuredTextComment
 
public class UnstructuredText : StructuredTextElement {

 protected String Text;

 public UnstructuredText ( String text ) {
  Reset(); Text = text;
 }//Constructor
 /// <summary>
 /// Takes exactly one token and moves pos past it, keeping its content as the line text.
 /// </summary>
 public UnstructuredText ( StructuredTextReader reader, ref LinkedListNode<StructuredTextToken> pos, StructuredTextType type ) {
  Reset();
  if ((reader == null) || (pos == null)) return;
  StructuredTextToken token = pos.Value;
  pos = pos.Next;
  Text = token.Content;
  LineNumber = token.LineNumber;
 }//Constructor

 public override void Reset () {
  base.Reset ();
  Text = null;
 }//Reset

 public override Boolean Write ( StructuredTextWriter writer, StructuredTextType type ) {
  if (writer == null) return false;
  // Written back as a None token, which the writer outputs as a line of its own.
  writer.Add(new StructuredTextToken(StructuredTextTokenType.None, Text));
  return true;
 }//Write
 
}//UnstructuredText
}//EldaRix.TextFile.Structured
