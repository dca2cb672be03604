/*
 * A list that watches its items, hooking each added item's PropertyChanged and unhooking each
 * removed item's. When an item reports IsDirty, the list sets its own IsDirty. A few other item
 * property names are passed on as the list's own PropertyChanged, under the same name.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

using System.Runtime.CompilerServices;
namespace OMN2Core.Utils
{

    public sealed class DirtyCollection<T> : ObservableCollection<T>
           where T : INotifyPropertyChanged
    {
        public DirtyCollection() : base()
        {
            // Hooked before the item-taking constructor adds anything, so those first items are
            // subscribed too.
            CollectionChanged += FullObservableCollectionCollectionChanged;
        }

        public DirtyCollection(IEnumerable<T> pItems) : this()
        {
            foreach (var item in pItems)
            {
                this.Add(item);
            }
        }


        protected override void ClearItems()
        {
            foreach (T item in this)
            {
                item.PropertyChanged -= ItemPropertyChanged;
            }
            base.ClearItems();
        }

        private void FullObservableCollectionCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // NewItems holds added items and the new item of a replace; OldItems holds removed
            // items and the replaced one.
            if (e.NewItems != null)
            {
                foreach (Object item in e.NewItems)
                {
                    ((INotifyPropertyChanged)item).PropertyChanged += ItemPropertyChanged;
                }
            }
            if (e.OldItems != null)
            {
                foreach (Object item in e.OldItems)
                {
                    ((INotifyPropertyChanged)item).PropertyChanged -= ItemPropertyChanged;
                }
            }
        }

        //dirty
        private bool _isDirty;
        public bool IsDirty
        {
            get { return _isDirty; }
            // Notifies only when set to true; setting false just clears the flag with no event.
            set
            {
                _isDirty = value;
                if (_isDirty)
                    OnPropertyChanged("IsDirty");
            }
        }

        public new event PropertyChangedEventHandler PropertyChanged
        {
            add { base.PropertyChanged += value; }
            remove { base.PropertyChanged -= value; }
        }


        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        private void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var arg =
                new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, sender, sender, IndexOf((T)sender));
            // Any item turning dirty marks the whole list dirty, and no item change clears it
            // again.
            if (e.PropertyName == "IsDirty")
                IsDirty = true;

            // These forwarded events carry only the property name, not which item changed.
            if (e.PropertyName == "IsSelected")
                OnPropertyChanged("IsSelected");

            if (e.PropertyName == "IsExpanded")
                OnPropertyChanged("IsExpanded");
            if (e.PropertyName == "Children")
                OnPropertyChanged("Children");
            if (e.PropertyName == "Waypoints")
                OnPropertyChanged("Waypoints");
            if (e.PropertyName == "ShowOnMap")
                OnPropertyChanged("ShowOnMap");


        }
    }

}
