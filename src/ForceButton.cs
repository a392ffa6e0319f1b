/*
 * Routes a click by m_BtnName: "fuse" upgrades the ForcePanel item, "evolve" passes it to
 * EvolutionPanel, and any other value ranks it up.
 */
using UnityEngine;

public class ForceButton : MonoBehaviour 
{
	public string m_BtnName;
	void OnClick() 
	{
		if (m_BtnName == "fuse") {
			// Fusing stops silently at max EXP, and money is checked only after that.
			if (MonoSingleton<ForcePanel>.Instance.CheckMaxEXP ()) {
				return;
			} else if (!MonoSingleton<ForcePanel>.Instance.CheckEnoughMoney ()) {
				Constants.NOT_ENOUGH_MONEY_TO_PAYMENT ("payment");
				return;
			} else {
				MonoSingleton<ForcePanel>.Instance.UpgradeItem ();
			}
		} else if (m_BtnName == "evolve")  {
			MonoSingleton<EvolutionPanel>.Instance.SetItemEvolve (MonoSingleton<ForcePanel>.Instance.getItem);
		} else {
			MonoSingleton<ForcePanel>.Instance.RankupItem();
		}

	}
}
