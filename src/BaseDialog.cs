/*
 * Generic dialog lookup: returns the first cached instance of T, otherwise searches the scene and
 * caches any hit. A miss is not cached.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class BaseDialog : MonoBehaviour
{
	public static T Singleton<T>() where T : BaseDialog
	{
		Type type = typeof(T);
		foreach(BaseDialog item in _Instances)
		{
			if(item is T) { return (T)item; }
		}

		//	登録されていなければシーンから探して登録してから返す
		T dialog =FindObjectOfType(type) as T;
		if(dialog != null) { _Instances.Add(dialog); }
		return dialog;
	}
	private static List<BaseDialog> _Instances = new List<BaseDialog>();

	void Start() {}

	void Update() {}
}
