/*
 * Inspector attribute describing a callback's expected signature; a null return type becomes void
 * and null parameter types become an empty array, so readers never see null.
 */
using UnityEngine;
using System;

public class CallbackFunctionAttribute : PropertyAttribute {
    public Type returnType;
    public Type[] paramTypes;
    public Delegate method;

    public CallbackFunctionAttribute(Type returnType = null, params Type[] paramTypes) {
        this.returnType = returnType != null ? returnType : typeof(void);
        this.paramTypes = paramTypes != null ? paramTypes : new Type[0];
    }
}
