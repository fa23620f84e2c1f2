/*
 * The cast's message window: ShowAsObservable types a CharacterMessage out one character at a
 * time on each subscription and completes once the whole message is shown.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using JALRERA.Manager;

namespace JALRERA.Hostesses
{
    public class MessageWindow : MonoBehaviour
    {
        [SerializeField] Text _txtMessage;

        const float TypeSeconds = 0.05f;

        public IObservable<Unit> ShowAsObservable(CharacterMessage row)
        {
            return Observable.Create<Unit>(observer =>
            {
                TextReset();
                SoundManager.PlaySE("KeybordType");
                var length = 0;
                return Observable.Interval(TimeSpan.FromSeconds(TypeSeconds))
                    .TakeWhile(_ => length < row.Message.Length)
                    .Subscribe(_ => _txtMessage.text = row.Message.Substring(0, ++length), () =>
                    {
                        observer.OnNext(Unit.Default);
                        observer.OnCompleted();
                    });
            });
        }

        public void TextReset()
        {
            _txtMessage.text = string.Empty;
        }
    }
}
