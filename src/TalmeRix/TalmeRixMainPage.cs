/*
 * Nests a private sealed partial class inside the partial MAUI ContentPage.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.Maui.Controls;

namespace TalmeRix
{
    public partial class TalmeRixMainPage : ContentPage
    {
        private sealed partial class LoginRequestForm
        {
            /// <summary>
            /// Though public, it is reachable only inside the page, because the class is private.
            /// </summary>
            public LoginRequestForm()
            {
            }
        }
    }
}
