using UnityEngine;

/// <summary>
/// Base state. GetStateType gives the key a machine stores the state under, so it must be unique
/// within one machine.
/// </summary>
public abstract class FSMState
{
	#region abstract

	/// <summary>
	/// Get current state type
	/// </summary>
	/// <returns></returns>
	public abstract int GetStateType();

	#endregion


	/// <summary>
	/// Init state
	/// </summary>
	public virtual void Init()
    {
    }
    
	/// <summary>
	///  Triggered event when enter current state
	/// </summary>
	public virtual void Enter()
    {
    }
    
	/// <summary>
	/// Update current state
	/// </summary>
	public virtual void Update()
    {
    }
    
	/// <summary>
	/// Check state transition, return destination state type .
	/// Only use this function when transit to a new state.  <br/>
	/// For example:
	/// if (condition)
	/// {
	/// 	return fsmstate.Type	//fsmstate.Type is new state's type 
	/// }
	/// </summary>
	/// <returns></returns>
	public virtual int CheckTransitions()
    {
        // Returning its own type means stay. The machine transitions only on a different type.
        return GetStateType();
    }
    
	/// <summary>
	/// Triggered event when exit current state
	/// </summary>
	public virtual void Exit()
    {
    }
    
}
