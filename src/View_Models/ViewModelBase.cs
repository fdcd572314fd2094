/*
 * Base for view models: raises PropertyChanged on request, gives each instance its own
 * AppServices, and holds a DisplayName that only subclasses set.
 */
using System.ComponentModel;
using LorvaNo.Tools.DataLogger.ToolSuite.Interfaces;

namespace LorvaNo.Tools.DataLogger.ToolSuite.View_Models
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public ViewModelBase()
        {
            AppServices = new AppServices();
        }

        public IAppServices AppServices { get; private set; }
        public string DisplayName { get; protected set; }

        #region PropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Setting a property doesn't notify by itself; subclasses call this with the property's
        /// name, as ConfigurationFileVM does for DisplayName. The local copy guards against a
        /// handler removed between the check and the call.
        /// </summary>
        protected void FirePropertyChangedEvent(string PropertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;

            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(PropertyName));
            }
        }
        #endregion
    }
}
