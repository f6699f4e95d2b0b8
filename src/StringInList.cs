/*
 * Attribute that holds a string list, given directly or returned by a method found through
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class StringInList : PropertyAttribute {
	public string[] List { get; private set; }
	public delegate string[] GetStringList();
	public StringInList(params string[] list) {
		List = list;
	} 
	public StringInList(Type type,string methodName) {
		MethodInfo method = type.GetMethod(methodName);
		if(method != null) {
			// Invoke with a null target needs a static, parameterless method; a result that is not
			// a string array leaves List null.
			List = method.Invoke(null,null) as string[];
		}else {
			Debug.LogError("NO SUCH METHOD "+methodName+" FOR "+type);
		}
	}
}
