/*
 * Put on an Animator's states: tells each state the animator enters.
 */
using System;
using UnityEngine;
using UniRx;

namespace JALRERA.UI
{
    public class StateMachineObservalbes : StateMachineBehaviour
    {
        readonly Subject<AnimatorStateInfo> _onStateEnter = new Subject<AnimatorStateInfo>();

        public IObservable<AnimatorStateInfo> OnStateEnterObservable { get { return _onStateEnter; } }

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            _onStateEnter.OnNext(stateInfo);
        }
    }
}
