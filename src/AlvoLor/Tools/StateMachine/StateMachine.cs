/*
 * Generic state machine. The owner calls Update to forward it to the current state. ChangeState
 * exits the old state, records it as PreviousState, gives the owner to the new one and enters it.
 * A null state means none; ChangeToPreviousState swaps current and previous, so two calls return
 * to the starting state.
 */
namespace AlvoLor.Tools.StateMachine
{
    public class State<TOwner>
    {
        public TOwner Owner { get; set; }

        public virtual void Enter()
        {
        }

        public virtual void Update()
        {
        }

        public virtual void Exit()
        {
        }
    }

    /// <summary>
    /// Holds one current state; changing it exits the old state and enters the new one at once.
    /// </summary>
    public class StateMachine<TOwner, TState> where TState : State<TOwner>
    {
        public StateMachine(TOwner owner)
        {
            Owner = owner;
        }

        public TOwner Owner { get; private set; }
        public TState CurrentState { get; private set; }
        public TState PreviousState { get; private set; }

        public void ChangeState(TState state)
        {
            var old = CurrentState;
            if (old != null)
                old.Exit();

            PreviousState = old;
            CurrentState = state;
            if (state != null)
            {
                // The owner is set before Enter so Enter can use it.
                state.Owner = Owner;
                state.Enter();
            }
        }

        public void ChangeToPreviousState()
        {
            ChangeState(PreviousState);
        }

        public void Update()
        {
            if (CurrentState != null)
                CurrentState.Update();
        }
    }
}
