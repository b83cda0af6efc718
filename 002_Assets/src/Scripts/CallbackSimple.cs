/*
 * Serializable target-and-method pair; Call sends the object as a message, does nothing without a
 * target, and tolerates targets lacking the method.
 */
using UnityEngine;
using System;

[Serializable]
public class CallbackSimple{
    public GameObject methodTarget;
    public string methodName;

    public CallbackSimple() {
    
    }

    public void Call(object _obj) {
        if (methodTarget) {
            methodTarget.SendMessage(methodName, _obj, SendMessageOptions.DontRequireReceiver);
        }
    }

}
