/*
 * Defines an XML-serializable tree that describes C16x source. A project holds source files, and a
 * source file holds local sections and macro definitions. A local section holds variable
 * definitions and procedures; procedures and macros hold code blocks, and blocks hold instruction
 * or macro-call lines. Public constructors require a name, most also a parent, and create empty
 * child lists. Parent links are XmlIgnore, so they are set only by those constructors and stay
 * null in deserialized objects.
 */
using System;
using System.Xml.Serialization;
using EldaRix.Collections;

namespace EldaRix.Document.SourceText.C16x
{
	/// <summary>
	/// The XmlInclude list lets a C16xElement reference be serialized and read back as any of these
	/// derived types.
	/// </summary>
	[XmlRoot("C16xElement")]
	[XmlInclude(typeof(C16xProject))]
	[XmlInclude(typeof(C16xSourceFile))]
	[XmlInclude(typeof(C16xLocalSection))]
	[XmlInclude(typeof(C16xMacroDefinition))]
	[XmlInclude(typeof(C16xProcedure))]
	[XmlInclude(typeof(C16xVariableDefinition))]
	[XmlInclude(typeof(C16xCodeBlock))]
	public abstract
	class C16xElement
	{
		[XmlAttribute("name")]
		public string Name { get; set; }

		/// <summary>
		/// Leaves Name null.
		/// </summary>
		protected C16xElement() { }

		/// <summary>
		/// A null or empty name throws ArgumentNullException.
		/// </summary>
		public C16xElement(string name)
		{
			if (String.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException("C16xElement() - Must have name.");
			}
			this.Name = name;
		}
	}
	
	[XmlRoot("C16xProject")]
	public 
	class C16xProject : C16xElement
	{
		[XmlArray("SourceFiles")]
		[XmlArrayItem("SourceFile")]
		public SerializableLinkedList<C16xSourceFile> SourceFiles { get; set; }

		/// <summary>
		/// Leaves SourceFiles null.
		/// </summary>
		protected C16xProject() {}

		public C16xProject(string name) : base(name)
		{
			this.SourceFiles = new SerializableLinkedList<C16xSourceFile>();
		}
	}

	[XmlRoot("C16xSourceFile")]
	public 
	class C16xSourceFile : C16xElement
	{
		[XmlIgnore]
		public C16xProject Parent { get; protected set; }

		[XmlArray("LocalSections")]
		[XmlArrayItem("LocalSection")]
		public SerializableLinkedList<C16xLocalSection> LocalSections { get; set; }
		[XmlArray("MacroDefinitions")]
		[XmlArrayItem("MacroDefinition")]
		public SerializableLinkedList<C16xMacroDefinition> MacroDefinitions { get; set; }

		protected C16xSourceFile() {}

		/// <summary>
		/// parent is stored without a null check, unlike the section, procedure and macro
		/// constructors.
		/// </summary>
		public C16xSourceFile(C16xProject parent, string name) : base(name)
		{
			this.Parent = parent;
			this.LocalSections = new SerializableLinkedList<C16xLocalSection>();
			this.MacroDefinitions = new SerializableLinkedList<C16xMacroDefinition>();
		}
	}
	
	[XmlRoot("C16xLocalSection")]
	public 
	class C16xLocalSection : C16xElement
	{
		[XmlIgnore]
		public C16xSourceFile Parent { get; protected set; }
		[XmlArray("VariableDefinitions")]
		[XmlArrayItem("VariableDefinition")]
		public SerializableLinkedList<C16xVariableDefinition> VariableDefinitions { get; protected set; }
		[XmlArray("Procedures")]
		[XmlArrayItem("Procedures")]
		public SerializableLinkedList<C16xProcedure> Procedures { get; protected set; }


		/// <summary>
		/// Unlike the other parameterless constructors, this one creates the lists; their setters
		/// are protected, so items can only be added to lists that already exist.
		/// </summary>
		protected C16xLocalSection()
		{
			this.VariableDefinitions = new SerializableLinkedList<C16xVariableDefinition>();
			this.Procedures = new SerializableLinkedList<C16xProcedure>();
		}

		public C16xLocalSection(C16xSourceFile parent, string name) : base(name)
		{
			if (parent == null)
				throw new ArgumentNullException("C16xLocalSection() - Must supply parent document.");

			this.Parent = parent;
			this.VariableDefinitions = new SerializableLinkedList<C16xVariableDefinition>();
			this.Procedures = new SerializableLinkedList<C16xProcedure>();
		}
	}
	
	public abstract
	class C16xCodeContainer : C16xElement
	{
		[XmlArray("Blocks")]
		[XmlArrayItem("Block")]
		public SerializableLinkedList<C16xCodeBlock> Blocks { get; set; }

		protected C16xCodeContainer() { }

		/// <summary>
		/// Every container built by name starts with one block named "." for code outside any
		/// declared block, so Blocks is never empty here; the parameterless constructor leaves
		/// Blocks null.
		/// </summary>
		public C16xCodeContainer(string name) : base(name)
		{
			this.Blocks = new SerializableLinkedList<C16xCodeBlock>();
			// Create an unnamed code block for any code not within a block declaration.
			this.Blocks.AddLast(new C16xCodeBlock(this, "."));
		}
	}
	
	public 
	class C16xProcedure : C16xCodeContainer
	{
		[XmlIgnore]
		public C16xLocalSection Parent { get; protected set; }
		
		protected C16xProcedure() { }
		
		public C16xProcedure(C16xLocalSection parent, string name) 
		: base(name)
		{
			if (parent == null)
				throw new ArgumentNullException("C16xProcedure() - Must supply local section.");

			this.Parent = parent;
		}
	}
	
	public 
	class C16xMacroDefinition : C16xCodeContainer
	{
		[XmlIgnore]
		public C16xSourceFile Parent { get; protected set; }
		
		protected C16xMacroDefinition() { }
		
		public C16xMacroDefinition(C16xSourceFile parent, string name) 
		: base(name)
		{
			if (parent == null)
				throw new ArgumentNullException("C16xMacroDefinition() - Must supply parent.");

			this.Parent = parent;
		}
	}
	
	[XmlRoot("C16xCodeBlock")]
	public 
	class C16xCodeBlock : C16xElement
	{
		/// <summary>
		/// Each line is written as an Instruction or MacroCall element according to its runtime
		/// type, and that element name picks the type again on reading.
		/// </summary>
		[XmlArray("Code")]
		[XmlArrayItem(typeof(C16xInstructionCodeLine), ElementName = "Instruction")]
		[XmlArrayItem(typeof(C16xMacroCallCodeLine), ElementName = "MacroCall")]
		public SerializableLinkedList<C16xCodeLine> Lines { get; set; }

		protected C16xCodeBlock() { }

		public C16xCodeBlock(C16xCodeContainer parent, string name) 
		: base(name)
		{
			// The parent is only validated by the base class name check; it is not stored, so a
			// block keeps no link to its container.
			this.Lines = new SerializableLinkedList<C16xCodeLine>();
		}
	}

	[XmlInclude(typeof(C16xInstructionCodeLine))]
	[XmlInclude(typeof(C16xMacroCallCodeLine))]
	[XmlRoot("C16xCodeLine")]
	public abstract
	class C16xCodeLine
	{
		[XmlIgnore]
		public C16xCodeBlock Parent { get; protected set; }
		[XmlAttribute("op")]
		public string Operation { get; set; }
		[XmlArray("Operands")]
		[XmlArrayItem("Operand")]
		public SerializableLinkedList<string> LiteralOperands { get; set; }

		protected C16xCodeLine() { }
		
		/// <summary>
		/// Both parent and op are required; LiteralOperands starts empty, while the parameterless
		/// constructor leaves it null.
		/// </summary>
		public C16xCodeLine(C16xCodeBlock parent, string op) 
		{
			if (parent == null)
				throw new ArgumentNullException("C16xCodeLine() - Must supply parent block.");
			if (String.IsNullOrEmpty(op))
				throw new ArgumentNullException("C16xCodeLine() - Operation must be supplied.");

			LiteralOperands = new SerializableLinkedList<string>();

			this.Parent = parent;
			this.Operation = op;
		}
	}
	
	/// <summary>
	/// Adds no members; the type alone selects the Instruction element name.
	/// </summary>
	public 
	class C16xInstructionCodeLine : C16xCodeLine
	{
		protected C16xInstructionCodeLine() : base() { }

		public C16xInstructionCodeLine(C16xCodeBlock parent, string op) : base(parent, op) { }
	}
	
	/// <summary>
	/// Adds no members; the type alone selects the MacroCall element name.
	/// </summary>
	public 
	class C16xMacroCallCodeLine : C16xCodeLine
	{
		protected C16xMacroCallCodeLine() : base() { }

		public C16xMacroCallCodeLine(C16xCodeBlock parent, string op) : base(parent, op) { }
	}
}
