using System;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;
using EldaRix.Test.Script;
using EldaRix.Collections;

namespace EldaRix.Test
{
	/// <summary>
	/// TestItem class has a tree structure, it applies to the filtered view
	/// </summary>
	[global::System.Xml.Serialization.XmlRootAttribute("testItem")]
	public class TestItem : IStringKeyedObject, INotifyPropertyChanged
	{
		#region "Properties"

		/// <summary>
		/// Event fires if the Key changes.
		/// </summary>
		public event IStringKeyedObjectKeyChangeHandler KeyChanged;

		// IStringKeyedObject implementations
		[XmlAttribute("key")]
		public string Key { get; set; }


		protected void OnKeyChanged(string oldvalue)
		{
			if (KeyChanged != null)
				KeyChanged(oldvalue);
		}
		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged(string propertyname)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
		}

		[XmlIgnore]
		public bool IsGenerated { get; set; }

		[XmlIgnore]
		public EldaRix.Test.Script.TestScriptItem Template;

		[XmlIgnore]
		public TestGroup Parent;

		/// <summary>
		/// Reads through Parent.Parent, so this throws while Parent or its procedure is unset, as
		/// on an item fresh from the deserializer before PostRead.
		/// </summary>
		[XmlIgnore]
		public TestScript Script { get { return Parent.Parent.Script;	} }

		[XmlIgnore]
		public TestProcedure Root;

		[XmlElement("Title")]
		public string HeaderText { get; set; }

		[XmlAttribute("expected")]
		public string ExpectedResultText { get; set; }

		protected string m_actualresulttext;
		[XmlElement("ActualResultText")]
		public string ActualResultText 
		{ 
			get { return m_actualresulttext; }
			set 
			{
				m_actualresulttext = value; 
				OnPropertyChanged("ActualResultText"); 
			}
		}

		protected double m_actualvalue;
		[XmlIgnore]
		public double ActualValue
		{
			get { return m_actualvalue; }
			// Min and max are tracked only in continuous run mode, and the first value seeds both;
			// for example 5, then 3, then 8 leaves MinSeen 3 and MaxSeen 8.
			set
			{
				m_actualvalue = value;
				ActualResultText = value.ToString();
				if (Script != null && Script.RunMode == TestScriptRunMode.Continuous)
				{
					if (MinSeen == null) MinSeen = value;
					if (value < MinSeen) MinSeen = value;
					if (MaxSeen == null) MaxSeen = value;
					if (value > MaxSeen) MaxSeen = value;
				}
			}
		}
		[XmlIgnore]
		public Int64 ActualDecimalValue { get; set; }

		[XmlElement("MinSeen")]
		public double? MinSeen { get; set; }
		[XmlElement("MaxSeen")]
		public double? MaxSeen { get; set; }

		/// <summary>
		/// Bypasses the ActualValue setter, so MinSeen and MaxSeen are not updated; only
		/// ActualResultText raises PropertyChanged.
		/// </summary>
		public void SetActualResultAllFormats(double d, Int64 l, string s)
		{
			m_actualvalue = d;
			ActualDecimalValue = l;
			ActualResultText = s;
		}

		[XmlElement("unit")]
		public string Unit { get; set; }

		[XmlAttribute("passes")]
		public int PassCount { get; set; }

		[XmlAttribute("fails")]
		public int FailCount { get; set; }

		[XmlAttribute("dev")]
		public string Device { get; set; }

		protected TestFunctionStatus m_status;
		[XmlElement("Status")]
		public TestFunctionStatus Status
		{
			get { return m_status;	}
			set 
			{
				// Counts rise only on an actual change, so setting Pass twice counts once; Root
				// totals move with the item counts, and other states count nothing.
				// An item fresh from the deserializer has no Parent yet; its counts are already restored.
				if (m_status != value && Parent != null)
				{
					// the current status will be lost, so count it.
					switch (value)
					{
						case TestFunctionStatus.Pass:
							PassCount ++;
							if (Root != null)
								Root.PassedItemCount ++;
							break;
						case TestFunctionStatus.Fail:
							FailCount ++;
							if (Root != null)
								Root.FailedItemCount ++;
							break;
					}
				}
				
				// PropertyChanged fires even when the status did not change.
				m_status = value;
				OnPropertyChanged("Status");
			}
		}
		
		[XmlIgnore]
		public string ErrorMessage { get; set; }

		[XmlElement("Tag")]
		public string Tag;

		/// <summary>
		/// Quick access to determine if this item is the first in its parent TestGroup.
		/// </summary>
		[XmlIgnore]
		public bool IsFirstInGroup
		{
			get
			{
				if (Parent == null) return false;
				if (Parent.Items.Count == 0) return false;
				if (Parent.Items[0] == this) return true;
				return false;
			}
		}

		public bool OnInitialization { get; set; }

		#endregion // Properties


		#region "Constructors"
		/// <summary>
		/// Unused.  Replaced by the overloaded constructor requiring parameters in use.
		/// Needed to satisfy the Xml deserializer.
		/// </summary>
		public TestItem()
		{
		}

		/// <summary>
		/// Normal constructor.
		/// </summary>
		public TestItem(TestGroup parent, string key, string headertext)
		{
			construct(parent, key, headertext);
		}

		/// <summary>
		/// Constructor when building from a template.
		/// </summary>
		public TestItem(TestGroup parent, TestScriptItem template)
		{
			Template = template;
			construct(parent, template.Key, template.Title);
			ExpectedResultText = template.ExpectedResult;
			Tag = template.Tag;
			Device = template.Device;
		}

		/// <summary>
		/// Root is taken from the group's procedure, so the group's Parent must already be set.
		/// </summary>
		protected void construct(TestGroup parent, string key, string headertext)
		{
			if (parent == null)
				throw new Exception("TestItem() - No parent group.");
			if (key == null || key == "")
				throw new Exception("TestItem() - Key required.");

			Parent = parent;
			Root = parent.Parent;

			Key = key;
			HeaderText = headertext;
			IsGenerated = false;
			OnInitialization = false;
		}
		#endregion // Constructors

		#region "Methods"

		public void Clear(bool clearhistory, bool clearinit)
		{
			// Items flagged OnInitialization keep their state unless clearinit is passed.
			if (OnInitialization && !clearinit)
				return;

			m_actualvalue = 0;
			ActualResultText = null;
			// Going through the setter counts no pass or fail, but still raises PropertyChanged.
			Status = TestFunctionStatus.None;
			// Pass and fail counts and the min and max seen survive unless history is cleared.
			if (clearhistory)
			{
				PassCount = 0;
				FailCount = 0;
				MinSeen = null;
				MaxSeen = null;
			}
		}
		#endregion // Methods
	}
}
