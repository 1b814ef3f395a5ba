/*
 * Single scope of string variables keyed by name, one level of TestContext's variable stack.
 * SetValue adds or overwrites, and GetValue returns null for unknown keys.
 */
using System;
using System.Collections.Generic;

namespace EldaRix.Test
{
    public class TestVariableCollection
    {
	    private Dictionary<String, String> m_variables;
	    public TestVariableCollection() {
		    m_variables = new Dictionary<String, String>();
	    }

	    public void SetValue(String key, String value) {
		    // Storing empty instead of null keeps null meaning an unset key.
		    if(value == null) value="";

		    // Overwrite existing if we must.
		    if(m_variables.ContainsKey(key)) {
			    m_variables[key]=value;
		    }
		    // Add entry if none exists.
		    else {
			    m_variables.Add(key, value);
		    }
	    }

	    public void SetValue(String key, Object value) {
		    this.SetValue(key, value.ToString());
	    }

	    public String GetValue(String key) {
		    if(m_variables.ContainsKey(key)) {
			    return m_variables[key];
		    }

		    return null;
	    }
    }
}
