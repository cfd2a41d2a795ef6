/*
 * Connects plugin-supplied menu entries to Windows Forms menus and runs their click handlers on a
 * separate thread. ContextMenuItem pairs a MenuEntryItem with its PluginProxy.
 * ContextMenuItemThread invokes that entry's Click delegate off the caller's thread and reports
 * any exception it throws through the logger and a message box.
 */
using System;
using System.Windows.Forms;
using EuphonyApi;

namespace Euphony
{
	public class ContextMenuItem : MenuItem
	{
	    private PluginProxy     _proxy;
	    private MenuEntryItem   _item;

	    public PluginProxy PluginProxy
	    {
	        get 
	        { 
	            return _proxy; 
	        }
	    }

	    public MenuEntryItem MenuEntryItem
	    {
	        get 
	        { 
	            return _item; 
	        }
	    }
	            
	    public ContextMenuItem(MenuEntryItem item, PluginProxy proxy) : base(item.Text)
	    {
	        _item = item;
	        _proxy = proxy;
	    }
	}

    public class ContextMenuItemThread
    {
        private System.Threading.Thread _thread;
        private ContextMenuItem _item;
        private System.EventArgs _eventArgs;
        
        public ContextMenuItemThread(ContextMenuItem item, System.EventArgs eventArgs)
        {
            _item = item;
            _eventArgs = eventArgs;
            // The thread is created here but only begins when Start is called; a Thread can be
            // started once, so a second Start throws.
            _thread = new System.Threading.Thread(new System.Threading.ThreadStart(this.Run));            
        }
        
        public void Start()
        {
            _thread.Start();
        }
        
        private void Run()
        {
            try
            {
                if(_item.MenuEntryItem.Click != null)
                    _item.MenuEntryItem.Click.Invoke(_item.MenuEntryItem, _eventArgs);
            }
            catch(Exception ex)
            {
                // The message names the plugin's file, which ties the failing handler to its
                // plugin.
                string exTitle = "the plugin '" + _item.PluginProxy.File.Name + "' threw an exception";
                
                Core.Instance.Logger.ErrorException(
                    exTitle, 
                    ex
                   );
                
                MessageBox.Show(exTitle + ":\n" + ex.ToString());
            }
        }
    }
}
