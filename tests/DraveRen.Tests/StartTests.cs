/*
 * Starts the program through Harness, then checks that LoginPage is the page shown.
 */
using DraveRen.Views;
using Xunit;

namespace DraveRen.Tests
{
    public class StartTests
    {
        [Fact]
        public void AFirstStartShowsTheLoginPage()
        {
            Harness.Start();
            Harness.Shown<LoginPage>();
        }
    }
}
