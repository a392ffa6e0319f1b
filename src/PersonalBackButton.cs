/*
 * Goes back a scene by popping the last PrevScene entry into Global.nextScene and loading the
 * Loading scene. Newly equipped skills are saved first.
 */
using UnityEngine;
using System.Collections.Generic;
public class PersonalBackButton : MonoBehaviour {
	public static List<string> PrevScene = new List<string>();
	private bool isClicked;
	
	void OnClick(){
		// isClicked is never reset, so each instance navigates at most once.
		if(isClicked){
			return;
		}
		isClicked = true;
		if(MonoSingleton<SkillsSys>.isInstanced && MonoSingleton<SkillsSys>.Instance.newSkillEquipped){
			MonoSingleton<SkillsSys>.Instance.SaveSkillOrder(()=>{
				Global.nextScene = PrevScene[PrevScene.Count - 1];
				PrevScene.RemoveAt(PrevScene.Count - 1);
				Global.DestroyLoadingImmediate = false;
				Application.LoadLevelAsync("Loading");
			});
		}else{
			Global.nextScene = PrevScene[PrevScene.Count - 1];
			PrevScene.RemoveAt(PrevScene.Count - 1);
			Global.DestroyLoadingImmediate = false;
			Application.LoadLevelAsync("Loading");
		}
	}
}
