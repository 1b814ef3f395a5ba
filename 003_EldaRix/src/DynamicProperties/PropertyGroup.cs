namespace EldaRix.DynamicProperties
{
    /// <summary>
    /// Base of a group of dynamic properties. Reading or writing a property goes through
    /// OnGetValue / OnSetValue, which raise GetValue / SetValue so a handler can supply or take
    /// the value; a derived group may store the values itself (see PropertyTable).
    /// </summary>
    public class PropertyGroup
    {
        public event PropertySpecEventHandler GetValue;
        public event PropertySpecEventHandler SetValue;

        public PropertyGroup()
        {
        }

        protected virtual void OnGetValue(PropertySpecEventArgs e)
        {
            if (GetValue != null)
                GetValue(this, e);
        }

        protected virtual void OnSetValue(PropertySpecEventArgs e)
        {
            if (SetValue != null)
                SetValue(this, e);
        }
    }
}
