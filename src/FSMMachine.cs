/*
 * Runs a finite state machine that is itself a state, so one machine can sit inside another.
 * States are registered under their type number with AddState, a default is set, and Start turns
 * ticking on. On its first tick UpdateMachine enters the default state. Each tick then asks the
 * current state for its next type, swaps to the registered state of that type with Exit then
 * Enter, and finally updates whichever state is current.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class FSMMachine : FSMState
{

    #region Properties
    /// <summary>
    /// Keyed by GetStateType, so a second state with the same type makes Dictionary.Add throw.
    /// </summary>
    protected Dictionary<int, FSMState> _fsmStates = new Dictionary<int, FSMState>();

    protected FSMState _defaultState;

    protected FSMState _currState;

    protected FSMState _goalState;

    /// <summary>
    /// Stays false until Start, and until then UpdateMachine returns at once.
    /// </summary>
    private bool _isRunning = false;

    #endregion

    #region Methods

    public virtual void UpdateMachine()
    {
        if (!_isRunning)
        {
            return;
        }

        if(_fsmStates.Count == 0)
        {
            Debug.LogError("FsmState list is empty");
            return;
        }

        if(_defaultState == null)
        {
            Debug.LogError("No default fsmstate");
            return;
        }

        if (_currState == null)
        {
            _currState = _defaultState;
            _currState.Enter();
        }
        int currType = _currState.GetStateType();
        int transitionType = _currState.CheckTransitions();
        // A state returns its own type to stay. For example, state 1 returning 2 swaps to
        // registered state 2, and state 2 is updated in the same tick.
        if (currType != transitionType)
        {
            if(TransitionState(transitionType))
            {
                _currState.Exit();
                _currState = _goalState;
                _currState.Enter();
            }
            else
            {
                // With an unknown type the current state is kept and still updated below.
                Debug.LogError("Unknow state type : " + transitionType);
            }
        }

        _currState.Update();
    }

    /// <summary>
    /// state transition
    /// </summary>
    /// <param name="goalStateType"></param>
    /// <returns> *True/False* wether state transition sucess or not </returns>
    protected virtual bool TransitionState(int goalStateType)
    {
        // TryGetValue writes the found state into _goalState, which UpdateMachine then makes
        // current.
        return _fsmStates.TryGetValue(goalStateType, out _goalState);
    }

    /// <summary>
    /// Add single state
    /// </summary>
    /// <param name="state"></param>
    public virtual void AddState(FSMState state)
    {
        _fsmStates.Add(state.GetStateType(), state);
        state.Init();
    }

    /// <summary>
    /// Set default state
    /// </summary>
    public virtual void SetDefaultState(FSMState state)
    {
        _defaultState = state;
    }

    /// <summary>
    /// Start state machine
    /// </summary>
    public void Start()
    {
        _isRunning = true;
    }

    #endregion
}
