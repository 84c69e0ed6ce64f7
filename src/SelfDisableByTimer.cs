using UnityEngine;

public class SelfDisableByTimer : MonoBehaviour
{
    public float playTime = 0f;
    public float selfdisable_in = 2f;
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // Uses scaled time. The counter resets before disabling, so each activation waits the full
        // delay.
        playTime += Time.deltaTime;
        if (playTime >= selfdisable_in)
        {
            playTime = 0f;
            gameObject.SetActive(false);
        }
    }
}
