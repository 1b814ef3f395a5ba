/*
 * Immutable pairing of an arbitrary data object with a loaded template. The constructor throws if
 * either one is null.
 */
using System;

namespace EldaRix.App.Templates
{
public class DataTemplateAssociation
	{
	public object Data { get; protected set; }
	public LoadedTemplate LoadedTemplate { get; protected set; }

	#region Construction
	public DataTemplateAssociation(object data, LoadedTemplate template)
		{
		if(data == null || template == null) throw new Exception("DataTemplateAssociation() - must be supplied with non-null data and a template.");

		this.Data = data;
		this.LoadedTemplate = template;
		}
	#endregion
	}
}
