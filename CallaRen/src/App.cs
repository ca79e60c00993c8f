using CallaRen.Data;
using CallaRen.Services;

namespace CallaRen
{
    public class App : Application
    {
        public App()
        {
            // Stored chat history connects the chat at start, as the signed-in user.
            _ = Task.Run(async () =>
            {
                var chat = ChatMessageService.Instance;
                await chat.WaitForHistoryCheckAsync();
                if (!chat.ShouldAutoInitialize) return;
                await MemoryStorage.Instance.WaitForDBInitializationAsync();
                await chat.EnsureInitializedAsync(MemoryStorage.Instance.CurrentUserEntity?.Email);
            });
        }

        /// <summary>
        /// The app's pages are not part of this code base: the window holds an empty page.
        /// </summary>
        protected override Window CreateWindow(IActivationState activationState)
        {
            return new Window(new ContentPage());
        }

        protected override void OnSleep()
        {
            LogService.Instance.Pause();
        }

        protected override void OnResume()
        {
            LogService.Instance.Resume();
        }
    }
}
