/*
 * Holds one alarm entry of an EC2 device description: a page, segment, address, mask and target
 * byte plus the name of an alarm variable. Read fills the fields from a six-value structured text
 * list, Write appends them back to an alarm block in the same order, and PostRead then links the
 * entry to a document parameter by that variable name.
 */
namespace EldaRix.DeviceDescription.EC2
{
using System;
using System.Collections.Generic;
using EldaRix.TextFile.Structured;
public class EC2AlarmItem : RENTEVANObject, IEC2MetaDataContainer
{
    public byte Page;
    public ushort Segment;
    public byte Address;
    public byte Mask;
    public byte Target;
    public string AlarmVariable;
    public ushort BaseAddress
    {
        get
        {
            // Page is the high byte and Address the low byte, so Page 0x12 and Address 0x34 give
            // 0x1234; Segment is not part of it.
            return (ushort)((this.Page<<8)|this.Address);
        }
    }
 
    public EC2Alarm Parent;
    public EC2Parameter TargetParameter;
    
    // Constructor
    public EC2AlarmItem()
    {
        this.Reset();
    }
    
    // Public Methods
    public override void Reset()
    {
        this.Page = 0x00;
        this.Segment = 0x0000;
        this.Address = 0x00;
        this.Mask = 0x00;
        this.Target = 0x00;
        this.AlarmVariable = null;
        this.Parent = null;
        this.TargetParameter = null;
    }
    
    public bool Read(StructuredTextList alarmitem,EC2DocumentErrorList errors)
    {
        // Null input returns false without adding anything to the error list.
        if((alarmitem == null) || (errors == null)) return false;
        
        // A wrong count is recorded but parsing still goes on; with fewer than six values a null
        // node throws and the catch returns false, and extra values are ignored.
        if(alarmitem.Values.Count != 6)
        {
            errors.AddLowLevelError(EC2DocumentErrorType.AlarmWrongNumberOfItems,alarmitem.LineNumber);
        }
        
        // Fields parsed before a failure keep their new values.
        try
        {
            LinkedListNode<string> current;
            
            current = alarmitem.Values.First;
            this.Page = Convert.ToByte(current.Value,16);
            
            current = current.Next;
            this.Segment = Convert.ToUInt16(current.Value,16);
            
            current = current.Next;
            this.Address = Convert.ToByte(current.Value,16);
            
            current = current.Next;
            this.Mask = Convert.ToByte(current.Value,16);
            
            current = current.Next;
            this.Target = Convert.ToByte(current.Value,16);
            
            current = current.Next;
            this.AlarmVariable = current.Value;
            
            return true;
        }
        catch
        {
            return false;
        }
    }
    
    public bool Write(StructuredTextBlock alarm)
    {
        StructuredTextList alarmitem;
        alarmitem = new StructuredTextList();
        
        // Values are written as upper-case hex without leading zeros, so Page 0x0A becomes "A",
        // which Read parses back with base 16.
        alarmitem.Values.AddLast(Convert.ToString(this.Page,16).ToUpper());
        alarmitem.Values.AddLast(Convert.ToString(this.Segment,16).ToUpper());
        alarmitem.Values.AddLast(Convert.ToString(this.Address,16).ToUpper());
        alarmitem.Values.AddLast(Convert.ToString(this.Mask,16).ToUpper());
        alarmitem.Values.AddLast(Convert.ToString(this.Target,16).ToUpper());
        
        alarmitem.Values.AddLast(this.AlarmVariable);        
        
        alarm.Add(alarmitem);
        
        return true;
    }
    
    public bool PostRead(EC2Document root)
    {
        if(root == null) return false;
        
        // Uses the AlarmVariable name set by Read to look up the parameter in the document.
        this.TargetParameter = root.Parameters.Get(this.AlarmVariable);
        
        return true;
    }
}
}
