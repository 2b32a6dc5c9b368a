/*
 * Holds one evaluated user's identity and profile values as plain properties; nothing here
 * validates them or raises change notifications.
 */
using System;

namespace TalmeRix;

public partial class TalmeRixMultiUserPage : ContentPage
{

    public class EvalUserViewModel
    {
        public string Guid { get; set; }
        public string EvalUserNameValue { get; set; }
        public string EvalUserCodeValue { get; set; }
        public string MPValue { get; set; }
        public int Gender { get; set; } //성별
        public int Age { get; set; }

        public string UserDescription { get; set; }






        public EvalUserViewModel()
        {


        }


    }
}
