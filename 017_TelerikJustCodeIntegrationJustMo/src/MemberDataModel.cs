/*
 * Wraps one MemberData for binding. It exposes the member's icon, full name and ShouldArrange
 * flag, and ShouldArrange writes pass through to the data and notify listeners only on a change.
 * It also builds a TypeDescription from the member's class depth and class type full name.
 * Ordering, equality and hashing of that description use only the depth, while its text is the
 * name.
 */
using Telerik.JustCode.Integration.JustMock;
using Telerik.JustCode.Settings;
using Telerik.JustCode.CommonLanguageModel.Data;
using System;
using System.ComponentModel;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.UserInterface;

namespace Telerik.JustCode.Integration.JustMock
{
    internal class MemberDataModel : INotifyPropertyChanged
    {
        public class TypeDescription : IComparable<TypeDescription>
        {
            public int Index { get; private set; }
            public string DisplayName { get; private set; }

            public TypeDescription(int index, string displayName)
            {
                this.Index = index;
                this.DisplayName = displayName;
            }

            public int CompareTo(TypeDescription other)
            {
                // Orders by Index alone: for example, Index 2 against Index 5 gives -3, so the
                // shallower description sorts first.
                return this.Index - other.Index;
            }

            public override bool Equals(object obj)
            {
                if (obj is TypeDescription)
                {
                    // Equality ignores DisplayName, so two descriptions with the same Index but
                    // different names count as equal. This matches GetHashCode returning Index.
                    return this.Index == ((TypeDescription)obj).Index;
                }

                // For any object that is not a TypeDescription, including null, this falls back to
                // object reference equality and so returns false.
                return base.Equals(obj);
            }

            public override int GetHashCode()
            {
                return this.Index;
            }

            public override string ToString()
            {
                // Returning the name lets bound lists and text displays show the class type name
                // instead of the type's name.
                return DisplayName;
            }
        }

        private readonly MemberData data;
        private readonly TypeDescription typeDescription;

        public MemberDataModel(MemberData data)
        {
            this.data = data;
            // The description is captured once, so later changes to ClassDepth or
            // ClassTypeFullName on data are not reflected here.
            this.typeDescription = new TypeDescription(data.ClassDepth, data.ClassTypeFullName);
        }
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        public SourceEntity Icon
        {
            get
            {
                return this.data.SourceEntity;
            }
        }

        public bool ShouldArrange
        {
            get
            {
                return this.data.ShouldArrange;
            }
            set
            {
                // Comparing first means writing the current value raises no ShouldArrange
                // notification.
                if (value != this.data.ShouldArrange)
                {
                    this.data.ShouldArrange = value;
                    OnPropertyChanged("ShouldArrange");
                }
            }
        }

        public string FullName
        {
            get
            {
                return this.data.FullName;
            }
        }

        public TypeDescription Description
        {
            get
            {
                return this.typeDescription;
            }
        }

        protected void OnPropertyChanged(string name)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
