using UnityEngine;
using System;

[Serializable]
public class CallbackFunction {
    // Object to call method on:
    public GameObject target;
    public Component comp;

    // Method name + param types stored for serialization. Also see CallbackFunctionAttribute.
    public string method;
    [SerializeField]
    public Type[] paramTypes;
    //the delegate : the actual function to call
    public Delegate action;

    public void Awake() {
    }

    public void Do(params object[] _params) {
        // Throws if action was never assigned. The argument count and types must match the
        // delegate's signature.
        action.DynamicInvoke(_params);        
    }

    

}
