using System;
using Valvonix.Toolbox.Tools;

namespace Valvonix.Toolbox.Services
{
    /// <summary>
    /// The application state that MainApp sets from the activities' lifecycle, and the internet reachability.
    /// </summary>
    public class NetworkInfo : INetworkInfo
    {
        readonly ActionList<ApplicationState> stateChangedActions = new ActionList<ApplicationState>();
        ApplicationState state;

        public void SetState(ApplicationState state)
        {
            this.state = state;
            // The state is stored first, so subscribers reading it while fired see the new value.
            stateChangedActions.Fire(state);
        }

        public IObservable<ApplicationState> WhenStateChanged()
        {
            // A new subscriber gets the current state at once, then every change.
            return new Observable<ApplicationState>(action => stateChangedActions.Add(action)).WhenSubscribed(action => action(state));
        }

        /// <summary>No connectivity check: the internet is taken as reachable, and never changes.</summary>
        public IObservable<InternetReachability> WhenStatusChanged()
        {
            // Nothing to unsubscribe from: the status is reported once.
            return new Observable<InternetReachability>(action => () => { }).WhenSubscribed(action => action(InternetReachability.Other));
        }
    }
}
