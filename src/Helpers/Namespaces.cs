// Namespaces that RiepilogoPage.xaml.cs names in a using; nothing lives in them yet.
namespace DraveRen.Helpers { }

namespace DraveRen.Views.CellTemplate { }
