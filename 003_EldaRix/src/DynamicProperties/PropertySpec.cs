namespace EldaRix.DynamicProperties
{
    /// <summary>
    /// Names one dynamic property of a PropertyGroup.
    /// </summary>
    public class PropertySpec
    {
        public string Name { get; private set; }

        public PropertySpec(string name)
        {
            Name = name;
        }
    }
}
