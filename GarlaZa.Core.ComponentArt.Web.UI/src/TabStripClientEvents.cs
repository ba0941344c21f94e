/*
 * Exposes four tab-strip client event handlers as designer-visible properties, each reading and
 * writing its handler through the inherited GetValue and SetValue under a string key equal to the
 * property name.
 */
#region using

using System.Drawing.Design;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Web;
using System.Web.UI;

#endregion

namespace GarlaZa.Core.ComponentArt.Web.UI
{
	[TypeConverter(typeof(ClientEventsConverter))]
  public class TabStripClientEvents : ClientEvents
  {
    /// <summary>
    /// These attributes make the designer write the handler as a nested element in markup, mark the
    /// parent as changed when it is edited, and treat null as unset.
    /// </summary>
    [NotifyParentProperty(true), DefaultValue(null), PersistenceMode(PersistenceMode.InnerProperty)]
    public ClientEvent Load
    {
      get
      {
        return GetValue("Load");
      }
      set
      {
        SetValue("Load", value);
      }
    }

    [NotifyParentProperty(true), DefaultValue(null), PersistenceMode(PersistenceMode.InnerProperty)]
    public ClientEvent TabMouseOut
    {
      get
      {
        return GetValue("TabMouseOut");
      }
      set
      {
        SetValue("TabMouseOut", value);
      }
    }

    [NotifyParentProperty(true), DefaultValue(null), PersistenceMode(PersistenceMode.InnerProperty)]
    public ClientEvent TabMouseOver
    {
      get
      {
        return GetValue("TabMouseOver");
      }
      set
      {
        SetValue("TabMouseOver", value);
      }
    }

    [NotifyParentProperty(true), DefaultValue(null), PersistenceMode(PersistenceMode.InnerProperty)]
    public ClientEvent TabSelect
    {
      get
      {
        // The getter and setter must use the same key string, or a handler set here would not be
        // read back.
        return GetValue("TabSelect");
      }
      set
      {
        SetValue("TabSelect", value);
      }
    }
  }
}
