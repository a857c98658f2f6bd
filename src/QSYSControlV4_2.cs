/*
 * Tracks the controls of one named Q-SYS component and relays their change feedback. AddControl
 * registers a control only when the core in QSYSMain.Cores already lists this component and the
 * control name is new. It then hooks the shared myComponentControlEvent to this component's
 * handler and sends a ChangeGroup.AddComponentControl request so the core reports that control.
 * Feedback raised on the shared event object passes through ComponentControlEventHandler to
 * OnComponentControlEvent subscribers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.SimplSharp;
using Newtonsoft.Json;

namespace QSYSControlV4_2{
	public class QSYSNamedComponent{
		public ushort ID;
		public String Component = "";
		public QSYSNamedControlEvent myComponentControlEvent = new QSYSNamedControlEvent();
		public Dictionary<string, QSYSNamedControl> myControls = new Dictionary<string, QSYSNamedControl>();
		/// <summary>
		/// Starts as an empty lambda, so invoking it with no subscribers never hits a null
		/// delegate.
		/// </summary>
		private EventHandler<QSYSNamedControlChangeArgs> _OnComponentControlEvent = (o,e)=> { };
        public event EventHandler<QSYSNamedControlChangeArgs> OnComponentControlEvent
        {
            add
            {
                // Skips a handler that is already subscribed, so subscribing twice does not
                // deliver each change twice.
                if (!_OnComponentControlEvent.GetInvocationList().Contains(value))
                    _OnComponentControlEvent += value;
            }
            remove
            {
                _OnComponentControlEvent -= value;                
            }
        }        
        public void ComponentControlEventHandler(Object sender, QSYSNamedControlChangeArgs rxData){
			// Re-raises the control's change with a null sender rather than the original sender.
			_OnComponentControlEvent(null,rxData);
		}
		
		/// <summary>
		/// Template for Component.Set requests, with the name and the value, position and ramp all
		/// starting empty or zero.
		/// </summary>
		protected SetComponentControl QSYSControlSet = new SetComponentControl()
			{
				jsonrpc = "2.0",
				id = 4001,
				method = "Component.Set",
				@params = new ParamsSetComponentControl()
				{
					Name = "",
					controls = new ControlsSetComponentControl()
					{
						Value = 0,
						Position = 0,
						Ramp = 0
					}
				}				
			};


        public void AddControl(String Name, ushort _ID)
        {
            if (QSYSMain.Cores[_ID].CoreNamedComponents.ContainsKey(this.Component))
            {	// We know this Core and this Component
				if (!myControls.ContainsKey(Name))
				{	// We don't already have this control
					if(QSYSMain.Cores[_ID].CoreDebug>5)
					CrestronConsole.PrintLine("Program - {0} - Core {1} Adding Control {2} to Component {3}",QSYSMain.progslot,_ID,Name,Component);
                    myComponentControlEvent.OnNamedControlEvent += ComponentControlEventHandler;
                    // The control's feedback raises this component's event.
                    myControls.Add(Name, new QSYSNamedControl() { NamedControl = Name, ID = _ID, myNamedControlEvent = myComponentControlEvent });
                    // Joins the control to the core's component change group, so the core reports
                    // later changes to it.
                    QSYSMain.Cores[_ID].QSYSSendData(JsonConvert.SerializeObject(new { jsonrpc = "2.0", id = 2002, method = "ChangeGroup.AddComponentControl",
                        @params = new { Id = QSYSCore.ConstCompChangeGroup, Component = new { Name = Component, Controls = new[] { new { Name } } } } }));
				}
			}
        }
	}
    public interface IQSYSNamedComponent {
        Dictionary<string, QSYSNamedControl> myControls();
    }
}
