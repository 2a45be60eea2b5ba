/*
 * Instantiates view prefabs from Resources under Prefabs/Views, caching each loaded prefab by
 * name. Each new instance is parented under the first Canvas found. A single instance registers
 * itself in Awake and is reached through GetInstance.
 */
using UnityEngine;
using System.Collections.Generic;


public class ViewManager : MonoBehaviour
{
    private Transform _viewContainerTF;

	private Dictionary<string, GameObject> _viewPrefabs = new Dictionary<string, GameObject>();

	private static ViewManager _instance;

	private void Awake() {
		_instance = this;
	}

	/// <summary>
	/// A name that fails to load is cached as null as well, so later calls return null without
	/// retrying the load.
	/// </summary>
	private GameObject GetViewPrefab(string viewName) {
		GameObject viewPrefab;
		if(_viewPrefabs.TryGetValue(viewName, out viewPrefab)) {
			return viewPrefab;
		}
		
		viewPrefab = Resources.Load<GameObject>("Prefabs/Views/" + viewName);
		_viewPrefabs.Add(viewName, viewPrefab);
		return _viewPrefabs[viewName];
	}

    public GameObject ShowView(string viewName)
    {
        GameObject viewPrefab = GetViewPrefab(viewName);
        GameObject view = Object.Instantiate<GameObject>(viewPrefab);
        view.SetActive(true);
        Transform viewTF = view.transform;
        // Local position and scale are reset after reparenting so the view sits at the canvas
        // origin at unit scale.
        viewTF.SetParent(viewContainerTF);
        viewTF.localPosition = Vector3.zero;
        viewTF.localScale = Vector3.one;

        return view;
    }


    public T ShowView<T>(string viewName) where T : MonoBehaviour {
        return ShowView(viewName).GetComponent<T>();
    }

    public void CloseView(GameObject view)
    {
		view.SetActive(false);
        Destroy(view);
    }

    /// <summary>
    /// Resolved on first use from the first Canvas found, then reused.
    /// </summary>
    public Transform viewContainerTF {
        get {
            if (_viewContainerTF == null) {
                _viewContainerTF = FindObjectOfType<Canvas>().transform;
            }
            return _viewContainerTF;
        }
    }

	public static ViewManager GetInstance() {
		return _instance;
	}
}
