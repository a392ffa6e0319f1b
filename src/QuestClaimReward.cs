/*
 * Shows one claimed reward card. A Display method resets the card, sets its sprite and label, and
 * plays a scale-in with sound and particles; clicks are accepted after one second. A click shrinks
 * the card while its position tween runs, and the object is deactivated once that tween reaches
 * its target. Unlike the box panel, one card is reused instead of new ones being spawned.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class QuestClaimReward : MonoBehaviour {
    public Transform m_Unbox, m_LbName, m_Eff, m_BG;
    public AudioClip m_AudioUnbox1, m_AudioUnbox2;
    [HideInInspector]
    public TweenPosition m_TweenPos;
    [HideInInspector]
    public TweenScale m_TweenScale;
    [HideInInspector]
    public TweenRotation m_TweenRot;
    [HideInInspector]
    public TweenAlpha m_TweenAlpha;
    [HideInInspector]
    public bool isDone;
	
    public void DisplayMisc(MiscItem mid){
        ResetFromBeginning();
        m_Unbox.GetComponent<UISprite>().spriteName = "Consume/Materials/" + mid.Name.ToLower().Replace(" ", string.Empty);
        m_LbName.GetComponent<UILabel>().text = "[00e32b]" + mid.Name + "[-]";
    }

    public void DisplayTreasure(string currency, int value){
        ResetFromBeginning();
        m_Unbox.GetComponent<UISprite>().spriteName = "Consume/" + currency + "pack";
        // Only gold, gem and honor set the label; any other currency keeps the previous text.
        if(currency == "gold"){
            m_LbName.GetComponent<UILabel>().text = "[ffff00]" + value + " gold[-]";
        }else if(currency == "gem"){
            m_LbName.GetComponent<UILabel>().text = "[00ffff]" + value + " gem[-]";
        }else if(currency == "honor"){
            m_LbName.GetComponent<UILabel>().text = "[ff8f38]" + value + " honor[-]";
        }
    }

    private void ResetFromBeginning(){
        m_Unbox.localScale = Vector3.one;
        m_Unbox.localPosition = Vector3.zero;
        audio.PlayOneShot(m_AudioUnbox1);
        // Each tween is looked up once and then cached in its field.
        if(m_TweenPos == null){
            m_TweenPos = m_Unbox.GetComponent<TweenPosition>();
        }
        if(m_TweenScale == null){
            m_TweenScale = m_Unbox.GetComponent<TweenScale>();
        }
        if(m_TweenAlpha == null){
            m_TweenAlpha = m_Unbox.GetComponent<TweenAlpha>();
        }
        // The position tween is off while the card is shown, so the card stays centred until the
        // click.
        m_TweenPos.enabled = false;
        // The same tween scales from 4 down to 1 on show and from 1 down to 0.1 on claim.
        m_TweenScale.from = Vector3.one * 4;
        m_TweenScale.to = Vector3.one;
        m_TweenScale.ResetToBeginning();
        m_TweenScale.PlayForward();
        m_TweenAlpha.ResetToBeginning();
        m_TweenAlpha.PlayForward();
        StartCoroutine(RunEffect());
    }

    private IEnumerator RunEffect(){
        yield return new WaitForSeconds(0.5f);
        audio.PlayOneShot(m_AudioUnbox2);
        m_Eff.GetComponent<ParticleSystem>().Play();
        UICamera.mainCamera.transform.rotation = Quaternion.identity;
        yield return new WaitForSeconds(0.5f);
        // isDone gates OnClick, so clicks during the first second are ignored.
        isDone = true;
    }

    void OnClick(){
        if(isDone){
            isDone = false;
            m_TweenPos.enabled = true;
            m_TweenPos.ResetToBeginning();
            m_TweenPos.PlayForward();
            m_TweenScale.from = Vector3.one;
            m_TweenScale.to = Vector3.one * .1f;
            m_TweenScale.ResetToBeginning();
            m_TweenScale.PlayForward();
            StartCoroutine(Move());
        }
    }

    private IEnumerator Move(){
        // Polls each fixed update until the position tween's value exactly equals its target, then
        // hides the whole object.
        while(m_TweenPos.value != m_TweenPos.to){
            yield return new WaitForFixedUpdate();
        }
        gameObject.SetActive(false);
    }
}
