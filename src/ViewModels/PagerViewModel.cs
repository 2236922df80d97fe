using Newtonsoft.Json;
using DraveRen.Models;
using DraveRen.Persist;
using DraveRen.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DraveRen.ViewModels
{
    /// <summary>
    /// Keeps the full list in Items and exposes a 50-row window in Page; _current is the zero-based
    /// page index.
    /// </summary>
    public class PagerViewModel<V>:BaseViewModel<V>
        where
            V : Item
    {

        private const int perPage = 50;

        private int _current = 0;

        /*
         Poiche' la gestione dell'item da e verso il database potrebbe non essere continua
        (il database viene popolato al boot in modo parzialem ad esempio - 30 gg) si
        ha la necessita' di scindere i dati in memoria con quelli persistenti su database.
        Tale gestione verra' fatta, per ora, in modo manuale (ad esempio AddAll, etc...)
         */
        public void ClearAll()
        {
            Items.Clear();
            Page.Clear();
        }

        /// <summary>
        /// Page is updated only when index falls in the current window, e.g. page 1 covers 50 to
        /// 99, so index 73 goes to Page slot 23; a full page then hands its last row to the next.
        /// </summary>
        public void InsertAll(V item, int index)
        {
            Items.Insert(index, item);

            if (index >= (this._current * perPage) && index < (1 + this._current) * perPage)
            {
                Page.Insert(index - _current * perPage,item);
                if (Page.Count > perPage) Page.RemoveAt(perPage);
            }
        }

        public void AddAll(V item)
        {
            Items.Add(item);

            // IndexOf finds the first equal element, so a duplicate already in Items makes the
            // page test use the earlier position.
            int index = Items.IndexOf(item);
            if (index >= (this._current * perPage) && index < (1 + this._current) * perPage)
                Page.Add(item);
        }



        /// <summary>
        /// Returns to the first page and rebuilds it from Items, for use after manual edits to
        /// Items.
        /// </summary>
        public void SyncPage()
        {
            _current = 0;

            List<V> list = new List<V>();
            int i = 0;
            foreach (V item in this.Items)
            {
                if (i++ >=  perPage)
                    break;
                else
                    list.Add(item);
            }
            Page.ReplaceWith(list);
            OnPropertyChanged("Posizione");
            OnPropertyChanged("Page");

        }

        public string Posizione
        {
            get {
                return string.Format(
                            "{0}/{1}",
                            this._current + 1,
                            NumPage
                           );
            }
        }

        protected internal override async Task ExecuteLoadItemsCommand()
        {
            // Table setup must finish before reading, or the query may run against a store that is
            // not initialised.
            if (_initTask != null)
                await _initTask;
            IsBusy = true;

            try
            {
                var items = await Task.Run(async() => await DataStore.GetItemsAsyncDirect(null));
                // Sorting before the copy makes both Items and the first page follow the item
                // ordering.
                items.Sort(); //Note: il metodo compareTo dell'item viene richiamato
                Items.Clear();
                foreach (var item in items)
                    Items.Add(item);

                _current = 0;
                Page.ReplaceWith(items.Count > perPage ? items.GetRange(0, perPage) : items);
                this.ExecLoaded();
            }
            catch (Exception ex)
            {
                // Load failures are only written to debug output; Items keeps whatever it held
                // before the failure.
                Debug.WriteLine(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Ceiling of Count / 50: 120 items give 3 pages, 100 give 2, and an empty list gives 0, so
        /// Posizione shows "1/0".
        /// </summary>
        public int NumPage
        {
            get
            {
                int pagine = Items.Count / perPage;
                if (Items.Count % perPage == 0)
                    return pagine;
                else
                    return pagine + 1;
            }
        }

        public int CurrentPage
        {
            get
            {
                return _current + 1;
            }
        }

        public void PrevPage()
        {
            if (_current > 0)
            {
                _current--;
                GoTo(_current);
            }
            OnPropertyChanged("Posizione");
            OnPropertyChanged("Page");
        }

        public void NextPage()
        {
            // With zero pages the condition is false, so the index never moves past the last page.
            if (_current < (NumPage - 1))
            {
                _current++;
                GoTo(_current);
            }
            OnPropertyChanged("Posizione");
            OnPropertyChanged("Page");
        }

        /// <summary>
        /// The caller must pass a page inside 0 to NumPage - 1; a higher page makes last smaller
        /// than first and the list capacity negative.
        /// </summary>
        public void GoTo(int page)
        {
            int first = page * perPage;
            int last = Math.Min((first + perPage), Items.Count);
            List<V> list = new List<V>(last - first);

            for (int i = first; i < last; i++)
                list.Add(Items[i]);
            Page.ReplaceWith(list);
            OnPropertyChanged("Posizione");
            OnPropertyChanged("Page");
        }


        private RangeObservableCollection<V> rangeObservableCollection = new RangeObservableCollection<V>();


        public RangeObservableCollection<V> Page
        {
            get { return rangeObservableCollection; }
        }
    }
}
