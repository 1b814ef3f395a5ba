/*
 * Records parse errors with the line where each occurred and turns each into a readable message.
 * The element constructors call the Add helpers on one shared list while parsing, and the document
 * keeps that list for callers to inspect.
 */
using System;
using System.Collections.Generic;

namespace EldaRix.TextFile.Structured {
public class StructuredTextError {
 public StructuredTextErrorType Type;
 public int LineNumber;

 public StructuredTextError ( StructuredTextErrorType type, int line ) {
  Type = type;
  LineNumber = line;
 }//Constructor

 /// <summary>
 /// Any type without a case here yields null rather than a message.
 /// </summary>
 public override String ToString () {
  String result = null;
  switch (Type) {
   case StructuredTextErrorType.ListBadlyFormed:
    result = String.Format("List of values badly formed on line #{0}. The list of values contains tokens of other non-list type.", LineNumber);
   break;
   case StructuredTextErrorType.AttributeBadlyFormed:
    result = String.Format("Attribute badly formed on line #{0}. The attribute definition was started but contained non-list types or end-of-file as a value.", LineNumber);
   break;
   case StructuredTextErrorType.BlockBadlyFormed:
    result = String.Format("Block badly formed, begun on line #{0}. A block of text has no form in this document.", LineNumber);
   break;
   case StructuredTextErrorType.BlockLabelEmpty:
    result = String.Format("Block label is empty on line #{0}. Block labels must not be empty.", LineNumber);
   break;
  }//switch
  return result;
 }

}//StructuredTextError

/// <summary>
/// Errors are kept in the order they were found.
/// </summary>
public class StructuredTextErrorList : LinkedList<StructuredTextError> {

 public void Add ( StructuredTextError error ) {
  // Null errors are ignored rather than stored.
  if (error == null) return;
  AddLast(error);
 }
 public void AddListError ( int linenumber ) {
  AddLast(new StructuredTextError(StructuredTextErrorType.ListBadlyFormed, linenumber));
 }
 public void AddAttributeError ( int linenumber ) {
  AddLast(new StructuredTextError(StructuredTextErrorType.AttributeBadlyFormed, linenumber));
 }

 public void AddBlockError ( int linenumber ) {
  AddLast(new StructuredTextError(StructuredTextErrorType.BlockBadlyFormed, linenumber));
 }

 public void AddBlockLabelEmptyError ( int linenumber ) {
  AddLast(new StructuredTextError(StructuredTextErrorType.BlockLabelEmpty, linenumber));
 }

}//StructuredTextErrorList

}//EldaRix.TextFile.Structured
