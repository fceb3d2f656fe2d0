/*
 * Keeps an inspector-assigned slider list and writes each integer passed to ValueChangeCheck to
 * the Unity console.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SliderManager : MonoBehaviour
{
    [SerializeField]private List<Slider> SliderList = new List<Slider>();

    private void Update()
    {
    }

    public void ValueChangeCheck(int value)
    {
        Debug.Log(value);
    }

    private void Start()
    {
    }
}
