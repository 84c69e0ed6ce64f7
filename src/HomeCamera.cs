using UnityEngine;
using DG.Tweening;
using UniRx;

public class HomeCamera : MonoBehaviour
{
	public int ResolX;
	public int ResolY;

    // Start is called before the first frame update
    void Start()
    {
		ResolX = Screen.width;
		ResolY = Screen.height;

		// Float casts avoid integer division; 1920x1080 gives 0.5625 and shifts x, 2400x1080 gives
		// 0.45.
		if( ((float)ResolY / (float)ResolX) > 0.5f )
		{
			transform.position = new Vector3( x : -0.83f, y : transform.position.y, z : transform.position.z );
		}
    }

    // Update is called once per frame
    void Update()
    {
		
    }

}
