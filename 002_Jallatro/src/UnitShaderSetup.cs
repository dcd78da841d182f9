/*
 * Runs once at Start and then removes itself. On low-end devices or the Windows web player it
 * swaps every child material that uses the outlined shader to Mobile/Diffuse. Otherwise it keeps
 * that shader and sets its outline color and width.
 */
using UnityEngine;

public class UnitShaderSetup : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		var renderers = this.GetComponentsInChildren<Renderer>();
		try{
			if (QualitySettingsUtil.IsLowEndDevice()  || Application.platform == RuntimePlatform.WindowsWebPlayer) {
				foreach (var r in renderers) {
	            	if (null != r.materials) {
	                	// Renderer.materials returns this renderer's own material instances, so
	                	// these changes leave the shared assets untouched.
	                	var materials = r.materials;
	                	foreach (var mat in materials) {
	                    	if (mat.shader.name == "Outlined/Silhouetted Diffuse" ) {
		                        mat.shader = Shader.Find("Mobile/Diffuse");
	                    	}
	                	}
	            	}
	        	}
	    	} else {
            	Color outlineColor;
            	bool isCity = GameHelper.IsCity();
            	// City scenes and objects on layer 16 get one outline color, and all others get
            	// the second.
            	if(isCity || gameObject.layer == 16) {
                	outlineColor = new Color(0.0392156862f, 0.0392156862f, 0.0392156862f, 1f);
            	} else {
                	outlineColor = new Color(.196078432f, .156862751f, .156862751f, 1f);
            	}

            	foreach (var r in renderers) {
                	if (null != r.materials) {
                    	var materials = r.materials;
                    	foreach (var mat in materials) {
	                        if (mat.shader.name != "Outlined/Silhouetted Diffuse" ) {
	                            continue;
	                        }
	                        if (mat.HasProperty ("_OutlineColor")) {
	                            mat.SetColor("_OutlineColor", outlineColor);
	                        }
	                        if (mat.HasProperty ("_Outline")) {
	                            mat.SetFloat("_Outline", 0.001f);
	                        }
                    	}
                	}
            	}
        	}
        }
        catch (System.Exception ex) {
        	// Any exception is only logged as a warning; Destroy(this) below still runs.
        	Debug.LogWarning("Theres an issue setting up for unit shader: " + gameObject + " " + ex.Message, gameObject);
        }
		Destroy(this);
	}
}
