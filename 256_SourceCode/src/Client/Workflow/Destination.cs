/*
 * Converts delegation destinations between the client API type and the IDestination model, turning
 * each allowed action name into an Action marked Batchable.
 */
using System.Collections.Generic;
using System.Linq;
using SourceCode.Client.Workflow;
using WC = SourceCode.Workflow.Client;

namespace SourceCode.Client.Workflow
{

	public class Destination : IDestination
	{
		#region Constructors and Destructors

		public Destination()
		{
			_allowedActions = new List<IAction>();
		}

		#endregion

		static internal Destination FromApi(WC.Destination dest)
		{
			var result = new Destination { Name = dest.Name };
            // The API supplies actions as a non-generic collection of names, so Cast is needed.
            var actions = dest.AllowedActions.Cast<string>().Select(x => new Action { Name = x, Batchable = true });
		    result._allowedActions.AddRange(actions);
            return result;
		}

		internal static WC.Destination ToApi(IDestination source)
		{
			var wdest = new WC.Destination() {Name= source.Name};
			foreach (IAction action in source.AllowedActions)
			{
				// Only action names go back to the API; Batchable is not carried over.
				wdest.AllowedActions.Add(action.Name);
			}
			return wdest;
		}

	    #region Public Properties


		public string Name { get; set; }

    	private readonly List<IAction> _allowedActions ;
        public IList<IAction> AllowedActions
		{
			get
			{
				return _allowedActions;
			}
		}
		#endregion

        internal void Refresh (WC.Destination destination)
        {
           Name=destination.Name;
           foreach (string action in destination.AllowedActions)
           {
               // Adds actions missing by name and keeps existing ones, so actions dropped from the
               // API list stay in this list.
               if (_allowedActions.All(x => x.Name != action))
               {
                   _allowedActions.Add(new Action{Name = action,Batchable = true});
               }
           }

        }

	}


}
