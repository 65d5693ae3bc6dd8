/*
 * Wraps an ArrangeMockData object for data binding. It builds one MemberDataModel per entry of
 * data.Members, in the same order. It also exposes the UseFluentSyntax flag, which writes straight
 * through to the wrapped data and raises PropertyChanged only when the value really changes.
 */
using System.ComponentModel;
using Telerik.JustCode.Integration.JustMock;

namespace Telerik.JustCode.Integration.JustMock
{
    internal class ArrangeMockDataModel : INotifyPropertyChanged
    {
        private readonly ArrangeMockData data;
        private readonly MemberDataModel[] members;

        public ArrangeMockDataModel(ArrangeMockData data)
        {
            this.data = data;
            // The array is sized and filled once here, so entries added to data.Members later
            // never appear in Members.
            this.members = new MemberDataModel[data.Members.Count];
            for (int i = 0; i < data.Members.Count; i++)
            {
                this.members[i] = new MemberDataModel(data.Members[i]);
            }
        }

        public MemberDataModel[] Members
        {
            get
            {
                return this.members;
            }
        }

        public bool UseFluentSyntax
        {
            get
            {
                return this.data.UseFluentSyntax;
            }
            set
            {
                // Skipping equal values keeps listeners from getting notifications for writes that
                // change nothing.
                if (value != this.data.UseFluentSyntax)
                {
                    this.data.UseFluentSyntax = value;
                    OnPropertyChanged("UseFluentSyntax");
                }
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate to a local first means a handler that unsubscribes between the
            // null check and the call cannot cause a null invocation.
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
    }
}
