/*
 * Detail view model that loads one Item when Shell navigation supplies an ItemId query value,
 * copying its id, name and description into bindable properties.
 */
using DraveRen.Models;
using System;
using System.Diagnostics;
using Xamarin.Forms;

namespace DraveRen.ViewModels
{
    [QueryProperty(nameof(ItemId), nameof(ItemId))]
    public class ItemDetailViewModel : BaseViewModel<Item>
    {
        private string itemId;
        private string text;
        private string description;
        public string Id { get; set; }

        public string Text
        {
            get => text;
            set => SetProperty(ref text, value);
        }

        public string Description
        {
            get => description;
            set => SetProperty(ref description, value);
        }

        public string ItemId
        {
            get
            {
                return itemId;
            }
            // Setting ItemId starts LoadItemId; because that method is async void, the setter
            // returns before the properties are filled.
            set
            {
                itemId = value;
                LoadItemId(value);
            }
        }

        /// <summary>
        /// A missing item leaves the properties unchanged, and any exception from the store is
        /// caught and only written to debug output.
        /// </summary>
        public async void LoadItemId(string itemId)
        {
            try
            {
                var item = await DataStore.GetItemAsync(itemId);
                if (item != null)
                {
                    Id = item.Id;
                    Text = item.Nome;
                    Description = item.Descrizione;
                }
            }
            catch (Exception)
            {
                Debug.WriteLine("Failed to Load Item");
            }
        }
    }
}
