/*
 * Clones pulseImage maxPulses times as children of this object and hides the template. Every
 * pulseInterval seconds it activates the next clone in round-robin order and uses LeanTween to
 * scale it from pulseScaleFrom to pulseScaleTo over pulseDuration. Each clone is hidden again when
 * its tween completes. A slot is reset before it is reused, so with a duration of 1 s, an interval
 * of 0.5 s and one pulse, each pulse is cut off halfway; two pulses let both finish.
 */
using UnityEngine;
using Jallatro.Utils;

public class PulseAnimation : MonoBehaviour {
    public GameObject pulseImage;
    public float pulseScaleFrom = 1;
    public float pulseScaleTo = 2;
    public float pulseDuration = 1;
    public float pulseInterval = 0.5f;
    public int maxPulses = 1;

    private LTDescr[] m_pulseTweens;
    private GameObject[] m_pulseObjects;
    private int m_pulseIndex;

    private float m_timeElapsed;

    void Start () {
        m_pulseTweens = new LTDescr[maxPulses];
        m_pulseObjects = new GameObject[maxPulses];

        m_pulseIndex = 0;
        // Starting at the interval makes the first Update fire a pulse at once.
        m_timeElapsed = pulseInterval;

        for (int i = 0; i < maxPulses; i++) {
            GameObject pulse = GameObject.Instantiate(pulseImage);
            pulse.name = pulseImage.name + "_" + i;
            pulse.SetActive(false);
            UIUtil.AttachChild(this.gameObject, pulse, false);

            m_pulseObjects[i] = pulse;
        }

        pulseImage.SetActive(false);
	}

    void OnDestroy () {
        for (int i = 0; i < maxPulses; i++) {
            this.ResetPulse(i);
        }

        m_pulseTweens = null;
        m_pulseObjects = null;
        m_pulseIndex = 0;

        m_timeElapsed = 0;
    }
	
	void Update () {
        m_timeElapsed += Time.deltaTime;

        if (m_timeElapsed >= pulseInterval) {
            this.TriggerPulse();
            m_timeElapsed = 0;
        }
	}

    private void TriggerPulse() {
        GameObject pulseObject = m_pulseObjects[m_pulseIndex];

        if (pulseObject != null) {
            // Reset any prev logic.
            this.ResetPulse(m_pulseIndex);

            // Setup.
            pulseObject.transform.localScale = new Vector3(pulseScaleFrom, pulseScaleFrom, 0);
            Vector3 finalScale = new Vector3(pulseScaleTo, pulseScaleTo, 0);
           
            pulseObject.SetActive(true);

            // Setup tween.
            object payload = m_pulseIndex;
            LTDescr pulseTween = LeanTween.scale(pulseObject, finalScale, pulseDuration).setOnComplete(this.PulseComplete).setOnCompleteParam(payload);
            m_pulseTweens[m_pulseIndex] = pulseTween;
        }

        // Increase index.
        m_pulseIndex++;

        if (m_pulseIndex >= maxPulses) {
            m_pulseIndex = 0;
        }
    }

    private void PulseComplete(object payload) {
        int resetPulseIndex = (int)payload;
        this.ResetPulse(resetPulseIndex);
    }

    /// <summary>
    /// Cancels the slot's running tween and hides its clone; the null checks allow calls after
    /// OnDestroy has cleared the arrays.
    /// </summary>
    private void ResetPulse(int pulseIndex) {
        if (m_pulseTweens != null &&  m_pulseTweens[pulseIndex] != null) {
            m_pulseTweens[pulseIndex].cancel();
            m_pulseTweens[pulseIndex] = null;
        }

        if (m_pulseObjects != null && m_pulseObjects[pulseIndex] != null) {
            m_pulseObjects[pulseIndex].SetActive(false);
        }
    }
}
