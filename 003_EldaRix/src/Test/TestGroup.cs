using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using EldaRix.Test.Script;
using EldaRix.Collections;

namespace EldaRix.Test
{
	/// <summary>
	/// A TestGroup is a single level group in the tree, contains TestItems. 
	/// </summary>
	/// <remarks>
	/// A TestGroup does NOT have a title (header text) that is required, nor a measured value.
	/// </remarks>
	[global::System.Xml.Serialization.XmlRootAttribute("testGroup")]
	public class TestGroup : IStringKeyedObject
	{
		#region "Properties"

		// IStringKeyedObject implementation
		[XmlAttribute("key")]
		public string Key { get; set; }	// from IStringKeyedObject
		/// <summary>
		/// Event fires if the Key changes.
		/// </summary>
		public event IStringKeyedObjectKeyChangeHandler KeyChanged;

		protected void OnKeyChanged(string oldvalue)
		{
			if (KeyChanged != null)
				KeyChanged(oldvalue);
		}

		/// <summary>
		/// By convention within this model:
		/// Key:			script-referenceable (e.g. to allow selection of which group(s) may run, sections to label results)
		/// HeaderText:		displayable text primarily (optional unless procedure-reserved)
		/// </summary>
		[XmlIgnore]
		public string HeaderText { get; set; }		// optional unless set with SetTitleResultText

		[XmlIgnore]
		public bool IsGenerated { get; set; }	// true when it's planned for deletion

		[XmlArray("items"), XmlArrayItem("item")]
		public KeyedList<TestItem> Items { get; set; }


		// Ref back to script we were built from
		[XmlIgnore]
		public TestScriptGroup Template;

		[XmlIgnore]
		public TestProcedure Parent;

		#endregion // Properties

		#region "Constructors"
		/// <summary>
		/// Needed by the deserializer
		/// </summary>
		public TestGroup()
		{
		}

		/// <summary>
		/// Normally used constructor, shallow.
		/// </summary>
		public TestGroup(TestProcedure parent, string key, string headertext)
		{
			if (parent == null)
				throw new Exception("TestGroup() - No parent test procedure.");
			if (key == null || key == "")
				throw new Exception("TestGroup() - Key required.");

			Parent = parent;
			Key = key;
			HeaderText = headertext;
			IsGenerated = false;
			// The parameterless constructor leaves Items null, so the methods below check for it.
			Items = new KeyedList<TestItem>();
		}

		/// <summary>
		/// Use to create from a script.
		/// </summary>
		public TestGroup(TestProcedure parent, TestScriptGroup template)
		{
			if (parent == null)
				throw new Exception("TestGroup() - No parent test procedure.");
			if (template == null)
				throw new Exception("TestGroup() - Template required.");

			Parent = parent;

			Template = template;
			Key = template.Key;
			HeaderText = template.Title;
			IsGenerated = false;

			Items = new KeyedList<TestItem>();
			// Items are built in template order, each linked to this group and its procedure.
			foreach (TestScriptItem item in template.Items)
				Items.AddLast(new TestItem(this, item));
		}
		#endregion // Constructors

		#region "Methods"
		/// <summary>
		/// Parent and Root on items are XmlIgnore and stay unset after reading; call this after
		/// deserialization to relink them to this group and its procedure.
		/// </summary>
		public void PostRead()
		{
			if (Items != null)
			{
				for (var node = Items.First; node != null; node = node.Next)
				{
					node.Value.Parent = this;
					node.Value.Root = Parent;
				}
			}
		}

		public void Clear(bool clearhistory, bool clearinit)
		{
			if (Items != null)
			{
				for (var node = Items.First; node != null; )
				{
					// Next is read before a possible Remove, so unlinking the current node does
					// not end the walk.
					var next = node.Next;
					// Generated items are removed rather than cleared.
					if (!node.Value.IsGenerated)
						node.Value.Clear(clearhistory, clearinit);
					else
						Items.Remove(node);
					node = next;
				}
			}
		}
		public TestItem AddItem(string key, string headertext)
		{
			// Keys are upper-cased, for example "volt1" becomes "VOLT1"; a null key throws here
			// before construct's own check.
			TestItem item = new TestItem(this, key.ToUpper(), headertext);
			Items.AddLast(item);
			return item;
		}

		public TestItem AddItem(string key, string headertext, string expectedresult)
		{
			TestItem item = new TestItem(this, key.ToUpper(), headertext);
			item.ExpectedResultText = expectedresult;
			Items.AddLast(item);
			return item;
		}
		#endregion // Methods
	}
}
