using System;
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;

public class BaseDialog : MonoBehaviour
{
	public static BaseDialog Singleton()
	{
		Type type = MethodInfo.GetCurrentMethod().DeclaringType;
		foreach(BaseDialog item in _Instances)
		{
			if(item.GetType() == type) { return item; }
		}

		//	登録されていなければシーンから探して登録してから返す
		BaseDialog dialog =FindObjectOfType(type) as BaseDialog;
		if(dialog != null) { _Instances.Add(dialog); }
		return dialog;
	}
	private static List<BaseDialog> _Instances = new List<BaseDialog>();

	void Start() {}

	void Update() {}
}
