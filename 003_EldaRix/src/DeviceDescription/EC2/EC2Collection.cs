/*
 * Holds a named collection of parameter names and, once resolved, the parameters themselves. Read
 * gathers the values of every list in a text block under the block's label, and Write puts them
 * back as a single list. PostRead, run against the finished document, looks each name up among the
 * document's parameters. It also registers this collection with each parameter it finds, so the
 * two sides refer to each other.
 */
#region Using Directives

using System;
using System.Xml.Serialization;
using System.Collections.Generic;

using EldaRix.Collections;
using EldaRix.TextFile.Structured;

#endregion

namespace EldaRix.DeviceDescription.EC2
{
  public class EC2Collection : RENTEVANObject, IEC2ReadWritable, IEC2MetaDataContainer, IStringKeyedObject
  {
    #region Construction

    public EC2Collection()
      : base()
    {
      Reset();
    }

    #endregion
    #region Reset

    public override void Reset()
    {
      Key = null;
      Items = new LinkedList<string>();
      // Parameters is filled only by PostRead, never by Read.
      Parameters = new KeyedList<EC2Parameter>();
    }

    #endregion
    #region Read / Write

    public bool Read(StructuredTextBlock coll, EC2DocumentErrorList errors)
    {
      Reset();
      // Reset has already cleared the collection, so a call with a null argument leaves it empty
      // and returns false.
      if (((coll == null) || (errors == null)))
      {
        return false;
      }
      Key = coll.GetBlockLabel();
      for (StructuredTextList param = coll.GetFirstList(); (param != null); param = coll.GetNextList())
      {
        // Every list's values are appended to one flat list: lists "a b" and "c" give Items a, b,
        // c.
        for (LinkedListNode<string> cparam = param.Values.First; cparam != null; cparam = cparam.Next)
        {
          Items.AddLast(cparam.Value);
        }
      }
      return true;
    }

    public bool Write(StructuredTextBlock collections)
    {
      if ((collections == null))
      {
        return false;
      }
      LinkedListNode<string>  cparam;
      StructuredTextBlock coll = new StructuredTextBlock(Key);
      StructuredTextList param = new StructuredTextList();
      // All items go into a single list, so the example above is written back as one list "a b c".
      for (cparam = Items.First; cparam != null; cparam = cparam.Next)
      {
        param.Values.AddLast(cparam.Value);
      }
      coll.Add(param);
      coll.AddBlankLine();
      collections.Add(coll);
      return true;
    }

    #endregion
    #region Key

    private IStringKeyedObjectKeyChangeHandler mKeyChangedHandler = null;
    public event IStringKeyedObjectKeyChangeHandler KeyChanged
    {
        // The subscribe and unsubscribe loops retry until the field still holds the snapshot they
        // combined with, so concurrent changes are not lost.
        add { IStringKeyedObjectKeyChangeHandler current = this.mKeyChangedHandler;
        IStringKeyedObjectKeyChangeHandler delKeyChangedHandler; 
        do
        { 
            delKeyChangedHandler = current;
            IStringKeyedObjectKeyChangeHandler combined = (IStringKeyedObjectKeyChangeHandler)Delegate.Combine(delKeyChangedHandler, value);
            current = System.Threading.Interlocked.CompareExchange(ref this.mKeyChangedHandler, combined, delKeyChangedHandler);
        } 
        while (!ReferenceEquals(current, delKeyChangedHandler)); 
        } 
        remove { IStringKeyedObjectKeyChangeHandler current = this.mKeyChangedHandler;
        IStringKeyedObjectKeyChangeHandler delKeyChangedHandler; 
        do 
        { 
            delKeyChangedHandler = current;
            IStringKeyedObjectKeyChangeHandler remaining = (IStringKeyedObjectKeyChangeHandler)Delegate.Remove(delKeyChangedHandler, value);
            current = System.Threading.Interlocked.CompareExchange(ref this.mKeyChangedHandler, remaining, delKeyChangedHandler);
        } 
        while (!ReferenceEquals(current, delKeyChangedHandler)); 
        } 
    }
    [XmlIgnore]
    protected string m_key = null;
    public String Key
    {
      get
      {
        return m_key;
      }
      set
      {
        string oldKey = m_key;
        m_key = value;
        // The handler is raised with the previous key, and only when the value actually changes.
        if (oldKey != m_key && mKeyChangedHandler != null)
        {
            mKeyChangedHandler(oldKey);
        }
      }
    }
    #endregion
    #region Items

    public LinkedList<string> Items;

    #endregion
    #region Parameters

    public KeyedList<EC2Parameter> Parameters;

    #endregion
    #region PostRead

    public bool PostRead(EC2Document root)
    {
      if ((root == null))
      {
        return false;
      }
      // Clearing first keeps a repeated PostRead from adding the same parameters twice.
      Parameters.Clear();
      for (LinkedListNode<string> item = Items.First; item != null; item = item.Next)
      {
          // Names with no matching parameter are skipped here but stay in Items, so Write still
          // emits them.
          EC2Parameter param = root.Parameters.Get(item.Value);
          if ((param != null))
          {
              Parameters.AddLast(item.Value, param, true);
              // The parameter records this collection under the collection's key, giving a link
              // back from parameter to collection.
              param.Collections.AddLast(Key, this, true);
          }
      }
      return true;
    }

    #endregion
  }
}
