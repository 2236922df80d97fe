/*
 * Generic base view model for list pages of Item-derived records. It keeps an observable Items
 * collection sorted by the items' own ordering and loads it from an IDataStore. Add, edit and
 * delete go to the store and are then applied to Items directly, so the bound list stays in step
 * without a reload. Subclasses supply field metadata through _info and FillFields, an optional
 * _initTask that loading waits for, and overrides for selection and adding. Property changes go
 * through SetProperty, which raises PropertyChanged only when a value actually changes.
 */
using DraveRen.Models;
using DraveRen.Persist;
using DraveRen.Services;
using Xamarin.Forms;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace DraveRen.ViewModels
{
    public class BaseViewModel<V> : INotifyPropertyChanged where V : Item
    {
        protected IDataStore<V> _dataStore;
        /// <summary>
        /// When non-null, add and edit pass the store the Hashtable that FillFields builds from
        /// this list; when null, they pass null.
        /// </summary>
        protected List<PersistFieldInfo> _info = null;
        /// <summary>
        /// Loading awaits this task first, so a subclass can set it to finish its setup before
        /// items are read.
        /// </summary>
        protected Task _initTask;
        private V _selectedItem = default(V);
        public virtual event EventHandler Loaded = null;
        /// <summary>
        /// Set by ExecLoaded after a successful load and never cleared here.
        /// </summary>
        public bool IsLoaded = false;

        public ObservableCollection<V> Items { get; }
        public Command LoadItemsCommand { get; }
        public Command EditItemCommand { get; }
        public Command AddItemCommand { get; }
        public Command DeleteItemCommand { get; }

        public Command<V> ItemTapped { get; }

        public BaseViewModel()
        {
            Title = "Items";
            Items = new ObservableCollection<V>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
            ItemTapped = new Command<V>(OnItemSelected);
            AddItemCommand = new Command(OnAddItem);
            // Because the store is created here, the DependencyService lookup in DataStore runs
            // only if a subclass later sets _dataStore to null.
            _dataStore = new UniversalDataStore<V>();
        }

        protected virtual void ExecLoaded()
        {
            IsLoaded=true;
            Loaded?.Invoke(this, new EventArgs());
        }

        protected internal virtual async Task ExecuteLoadItemsCommand()
        {
            if (_initTask != null)
                await _initTask;

            IsBusy = true;

            try
            {
                // The store read runs on the thread pool, and the result is sorted with the items'
                // own comparison, which OperationAdd relies on when inserting.
                var items = await Task.Run(async () => await DataStore.GetItemsAsyncDirect(null));
                items.Sort();
                Items.Clear();
                foreach (var item in items)
                {
                    Items.Add(item);
                }

                // Loaded is raised only when the fetch, sort and refill all succeed; if the fetch
                // or sort throws, Items keeps its previous contents.
                ExecLoaded();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex);
            }
            finally
            {
                // Runs on both paths, so a failed load does not leave IsBusy set.
                IsBusy = false;
            }
        }

        public void OnAppearing()
        {
            IsBusy = true;
            // The setter still calls OnItemSelected, here with the default value (null for this
            // reference type).
            SelectedItem = default(V);
        }

        public V SelectedItem
        {
            get => _selectedItem;
            set
            {
                SetProperty(ref _selectedItem, value);
                // Called even when SetProperty found the value unchanged, so overrides must cope
                // with repeated values and null.
                OnItemSelected(value);
            }
        }

        protected virtual Hashtable FillFields(V item, List<PersistFieldInfo> info)
        {
            return new Hashtable(); 
        }

        protected virtual async void OnAddItem(object obj)
        {
            await Task.FromResult(true);
        }

        public virtual async Task OperationAdd(V item)
        {
            try {
                if (_info!=null)
                    await DataStore.AddItemAsync(item, FillFields(item, _info));
                else
                    await DataStore.AddItemAsync(item,null);
                // cerca punto di inserimento sulla griglia
                int i = 0;
                // A linear scan finds the first item not less than the new one, which keeps Items
                // sorted. For example, with items comparing as 1, 3, 5, a new 4 stops at i = 2 and
                // lands between 3 and 5; an equal item goes before existing ones.
                while (i < Items.Count && Items[i].CompareTo(item) < 0)
                    i++;
                Items.Insert(i, item);
            } catch (Exception ee)
            {
                // Not rethrown: the exception is sent as the sender of an "Error" message, and
                // Items is left untouched because the store call comes first.
                MessagingCenter.Send(ee, "Error");
            }
        }

        public virtual async Task OperationEdit(V item)
        {
            try
            {
                if (_info != null)
                    await DataStore.UpdateItemAsync(item, FillFields(item, _info));
                else
                    await DataStore.UpdateItemAsync(item, null);
                // Matches by Id and replaces the entry at the same index, so order is not
                // recomputed; an item missing from Items is saved but not added.
                var e_item = Items.FirstOrDefault(arg => arg.Id == item.Id);
                if (e_item != null)
                {
                    int index = Items.IndexOf(e_item);
                    Items.RemoveAt(index);
                    Items.Insert(index, item);
                }
            }
            catch (Exception ee)
            {
                MessagingCenter.Send(ee, "Error");
            }
        }

        public virtual async Task OperationDelete(V item)
        {
            try {
                await DataStore.DeleteItemAsync(item.Id);
                // The entry is removed only after the store delete has succeeded.
                V e_item = Items.Where(arg => arg.Id == item.Id).FirstOrDefault();
                if (e_item != null)
                    Items.Remove(e_item);
            } catch (Exception ee)
            {
                MessagingCenter.Send(ee, "Error");
            }
        }

        protected virtual async void OnItemSelected(V item)
        {
            await Task.FromResult(true);
        }

        public IDataStore<V> DataStore
        {
            get
            {
                if (_dataStore == null)
                {
                    // Uses a registered store if there is one, otherwise falls back to
                    // UniversalDataStore.
                    _dataStore = DependencyService.Get<IDataStore<V>>() ?? new UniversalDataStore<V>(); 
                }
                return _dataStore;
            }
        }

        bool isBusy = false;
        public bool IsBusy
        {
            get { return isBusy; }
            set { SetProperty(ref isBusy, value); }
        }

        string title = string.Empty;
        public string Title
        {
            get { return title; }
            set { SetProperty(ref title, value); }
        }

        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName]string propertyName = "",
            Action onChanged = null)
        {
            // Equal values under the type's default comparer return false and raise nothing;
            // otherwise onChanged runs before PropertyChanged.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Copying to a local means an unsubscription between the check and the call cannot
            // leave the handler null.
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
