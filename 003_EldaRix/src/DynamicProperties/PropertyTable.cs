using System.Collections;


namespace EldaRix.DynamicProperties
{
    /// <summary>
    /// Sample dynamic property implementation that stores
    /// property values in a local hash table
    /// </summary>
    public class PropertyTable : PropertyGroup
    {
        // hash table used to store properties
        Hashtable propValues;

        public PropertyTable()
            : base()
        {
            propValues = new Hashtable();
        }

        #region Indexer Property
        /// <summary>
        /// Direct access by property name; a missing key reads as null.
        /// </summary>
        public object this[string key]
        {
            get { return propValues[key]; }
            set { propValues[key] = value; }
        }
        #endregion

        /// <summary>
        /// The table is read before the base call, so event handlers see the stored value.
        /// </summary>
        protected override void OnGetValue(PropertySpecEventArgs e)
        {
            e.Value = propValues[e.Property.Name];
            base.OnGetValue(e);     // raise event
        }


        /// <summary>
        /// The value is stored before the event is raised, so handlers see it already in the table.
        /// </summary>
        protected override void OnSetValue(PropertySpecEventArgs e)
        {
            propValues[e.Property.Name] = e.Value;
            base.OnSetValue(e);     // raise event
        }
    }

}
