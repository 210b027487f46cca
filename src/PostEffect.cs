/*
 * Runs a full-screen image effect in the camera's render pass, using whatever material and
 * progress value the assigned IPostEffect supplies.
 */
using UnityEngine;

public class PostEffect : MonoBehaviour
{
	public interface IPostEffect {
		Material GetMaterial();
		float GetStepValue();
	}

	static PostEffect _Instance;

	public IPostEffect Effect;

	public static PostEffect Singleton() {
		if (_Instance == null) {
			_Instance=FindObjectOfType(typeof(PostEffect)) as PostEffect;
		}
		return _Instance;
	}

	void Start () {
	}

	void OnRenderImage(RenderTexture source, RenderTexture destination) {
		// With no effect set the image is copied to the destination unchanged.
		if (Effect!=null) {
			Material material=Effect.GetMaterial();
			// The step value is pushed to the material's _Step property each frame before the
			// blit.
			material.SetFloat("_Step",Effect.GetStepValue());
			Graphics.Blit(source,destination,material);
		}
		else {
			Graphics.Blit(source,destination);
		}
	}

}
