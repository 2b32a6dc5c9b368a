namespace DravaRen.Helpers
{
    /// <summary>
    /// Dialogs over the page on screen: the top modal page of the app's window, else its page.
    /// </summary>
    public class AXIUIHelperUI
    {
        private static Page CurrentPage
        {
            get
            {
                var page = Application.Current.Windows[0].Page;
                return page.Navigation.ModalStack.LastOrDefault() ?? page;
            }
        }

        /// <summary>
        /// Asks for a group name, starting from groupname, with description shown above the entry.
        /// Cancel gives null.
        /// </summary>
        public static Task<string> DisplayGroupNameInputPage2(string groupname, string description)
        {
            return CurrentPage.DisplayPromptAsync("그룹 이름", description, "확인", "취소", initialValue: groupname);
        }

        public static Task DisplayAlertAsync(string title, string message)
        {
            return CurrentPage.DisplayAlert(title, message, "확인");
        }
    }
}
