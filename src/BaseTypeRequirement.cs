/*
 * Shows this object only while the linked base's type equals Type, and rechecks on every OnReceive
 * of that base.
 */
using UnityEngine;
using SimpleJSON;

public class BaseTypeRequirement : MonoBehaviour
{
    public Base Base;
    public Base.EBaseType Type;

    void Awake()
    {
        Base.OnReceive.AddListener(UpdateState);
        UpdateState();
    }

    void UpdateState()
    {
        if (Base == null)
        {
            return;
        }
        gameObject.SetActive(Base.BaseType == Type);
    }
}
