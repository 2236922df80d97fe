/*
 * Declares async printing of an Articolo with a copy count, returning a bool.
 */
using DraveRen.Models;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace DraveRen.Services
{
    public interface IPrintEtichetta
    {
        Task<bool> Stampa(Articolo lotto, Page parent, int numcopies);
    }
}
