/*
 * Immutable pairing of a device class identifier with a loaded template. The constructor throws
 * unless both are non-null.
 */
using System;
using EldaRix.Identifiers;

namespace EldaRix.App.Templates
{
public class DeviceTemplateAssociation
	{
	public DeviceClassIdentifier DeviceIdentifier { get; protected set; }
	public LoadedTemplate LoadedTemplate { get; protected set; }

	#region Construction
	public DeviceTemplateAssociation(DeviceClassIdentifier id, LoadedTemplate template)
		{
		if(id == null || template == null) throw new Exception("DeviceTemplateAssociation() - with invalid parameters.");

		this.DeviceIdentifier = id;
		this.LoadedTemplate = template;
		}
	#endregion
	}
}
