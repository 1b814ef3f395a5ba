/*
 * Holds one alarm: a key, an ordered list of condition items and the parameter that the key names.
 * Read fills the key from a text block's label and turns each list in the block into a condition
 * item. PostRead must run after the whole document is read, because it looks the key up among the
 * document's parameters and lets each condition resolve its own references. Write emits the alarm
 * as one labelled block whose content the conditions write themselves.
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
  public class EC2Alarm : RENTEVANObject, IEC2ReadWritable, IEC2MetaDataContainer, IStringKeyedObject
  {
    #region Construction
    
    public EC2Alarm()
      : base()
    {
      Reset();
    }

    #endregion
    #region Reset

    public override void Reset()
    {
      Key = null;
      // A new list is made so that any earlier conditions are discarded rather than merged with
      // the next Read.
      Conditions = new LinkedList<EC2AlarmItem>();
      Parameter = null;
    }

    #endregion
    #region Read / Write

    public bool Read(StructuredTextBlock alarm, EC2DocumentErrorList errors)
    {
      // Reset runs before the argument check, so a call with a null argument still empties the
      // alarm before it returns false.
      Reset();
      if (((alarm == null) || (errors == null)))
      {
        return false;
      }
      // Setting the key here can raise KeyChanged.
      Key = alarm.GetBlockLabel();
      for (StructuredTextList param = alarm.GetFirstList(); (param != null); param = alarm.GetNextList())
      {
        EC2AlarmItem item = new EC2AlarmItem();
        // A list whose item fails to read is left out of Conditions, and reading carries on with
        // the next list.
        if (item.Read(param, errors))
        {
          item.Parent = this;
          Conditions.AddLast(item);
        }
      }
      return true;
    }

    public bool Write(StructuredTextBlock alarms)
    {
      if ((alarms == null))
      {
        return false;
      }
      LinkedListNode<EC2AlarmItem> item;
      StructuredTextBlock alarm = new StructuredTextBlock(Key);
      StructuredTextList param = new StructuredTextList();
      for (item = Conditions.First; item != null; item = item.Next)
      {
        // Conditions are written in list order into the alarm's own block, and the blank line then
        // separates it from the next block in the output.
        item.Value.Write(alarm);
      }
      alarm.AddBlankLine();
      alarms.Add(alarm);
      return true;
    }

    #endregion
    #region Key

    private IStringKeyedObjectKeyChangeHandler mKeyChangedHandler = null;
    public event IStringKeyedObjectKeyChangeHandler KeyChanged
    {
        // The handler is combined with a snapshot and stored only if the field still holds that
        // snapshot; otherwise the loop retries with the newer value, so concurrent subscriptions
        // are not lost.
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
        // Strings compare by value, and the handler receives the old key: changing "A" to "B"
        // raises it with "A", while assigning "A" again raises nothing.
        if (oldKey != m_key && mKeyChangedHandler != null)
        {
            mKeyChangedHandler(oldKey);
        }
      }
    }
    #endregion
    #region Conditions

    public LinkedList<EC2AlarmItem> Conditions;

    #endregion
    #region Parameter

    /// <summary>
    /// Stays null after Read until PostRead resolves it.
    /// </summary>
    public EC2Parameter Parameter;

    #endregion
    #region PostRead

    public bool PostRead(EC2Document root)
    {
      if ((root == null))
      {
        return false;
      }
      Parameter = root.Parameters.Get(Key);
      for (LinkedListNode<EC2AlarmItem> item = Conditions.First; item != null; item = item.Next)
      {
        // Parent is set again so that conditions added to the list after Read also point back to
        // this alarm.
        item.Value.Parent = this;
        item.Value.PostRead(root);
      }
      return true;
    }

    #endregion
  }
}
