/*
 * Base of the building menu buttons. SetBuilding comes first: CheckActive decides whether the
 * button is shown, and if it is, Format runs and the label turns red when CheckRequirements fails.
 * StartTask checks the same things again and runs OnAction, which can pay or cancel. It then sends
 * a building request with the building id, hides all building menus and adds a loading task of
 * taskType. A request error removes the loading tasks. The default checks all return false, so
 * subclasses override them.
 */
using SimpleJSON;
using System;
using System.Collections.Specialized;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public abstract class TaskBtn : MonoBehaviour {
	public Text Label;
	[SerializeField] private UnityEvent onActionStart;
	private string action;
	private string taskType;
	private Building building;

	public TaskBtn(string action, string taskType) {
		this.taskType = taskType;
		this.action = action;
	}

	public UnityEvent OnActionStart {
		get { return onActionStart; }
	}

	public void StartTask() {
		// Fails with a hint when no building is set, the button is hidden, or requirements are not
		// met.
		if(building == null || !gameObject.activeInHierarchy || !CheckRequirements(building)) {
			Alert.ShowTerm("Hint.invalid");
			return;
		}
		if(!OnAction(building)) {
			return;
		}
		
		NameValueCollection param = new NameValueCollection();
		param["buildingid"] = building.Id.ToString();

		if(onActionStart != null) {
			onActionStart.Invoke();
		}
			
		Root.I.Backend.Pull("building", action, param, null, "userkey", error => {
			building.RemoveLoadingTasks();
		});
		
		foreach(BuildingMenu buildingMenu in UnityEngine.Object.FindObjectsOfType<BuildingMenu>()) {
			buildingMenu.Hide();
		}
		
		// An empty taskType skips the loading task.
		if(taskType != string.Empty) {
			building.AddLoadingTask(taskType);
		}
	}

	public void SetBuilding(Building building) {
		this.building = building;
		// Resets to white because an earlier Disable may have turned the label red.
		Label.color = Color.white;
		
		if(CheckActive(building)) {
			OnActiveChange(true);
		} else {
			OnActiveChange(false);
			// Hidden buttons skip formatting and the requirement check.
			return;
		}

		Format(building);
		if(!CheckRequirements(building)) {
			Disable();
		}
	}

	protected virtual bool CheckRequirements(Building building) {
		return false;
	}

	protected virtual bool CheckActive(Building building) {
		return false;
	}

	protected virtual void Format(Building building) {
	}

	protected virtual void Disable() {
		Label.color = Color.red;
	}

	protected virtual bool OnAction(Building building) {
		return false;
	}

	protected virtual void OnActiveChange(bool active) {
		gameObject.SetActive(active);
	}
}
