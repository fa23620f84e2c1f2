/*
 * Relays Firebase dynamic links to subscribers. Initialize subscribes to the static
 * DynamicLinkReceived event, and each event is pushed through OnReceviedEvent.
 */
using System;
using Firebase.DynamicLinks;
using UniRx;

namespace Network.Firebase.DynamicLink
{
    public class DynamicLinksManager : IFirebaseManager
    {
        private readonly Subject<ReceivedDynamicLinkEventArgs> _onReceviedEvent = new Subject<ReceivedDynamicLinkEventArgs>();

        public IObservable<ReceivedDynamicLinkEventArgs> OnReceviedEvent
        {
            get { return _onReceviedEvent.AsObservable(); }
        }
        
        public DynamicLinksManager()
        {
        }
        
        public void Dispose()
        {
            // The static handler is removed before the subject is disposed, so no event reaches a
            // disposed subject.
            DynamicLinks.DynamicLinkReceived -= OnDynamicLink;
            if (_onReceviedEvent != null)
            {
                _onReceviedEvent.Dispose();
            }
        }

        public void Initialize()
        {
            DynamicLinks.DynamicLinkReceived += OnDynamicLink;
        }

        private void OnDynamicLink(object sender, EventArgs args)
        {
            // The as cast yields null if args is another EventArgs type.
            _onReceviedEvent.OnNext(args as ReceivedDynamicLinkEventArgs);
        }
    }
}
