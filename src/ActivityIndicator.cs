/*
 * Runs a five-second countdown: until time exceeds finish, each frame lowers the material's
 * _Cutoff from 1 toward 0 and shows the elapsed percentage.
 */
using UnityEngine;
using System.Collections.Generic;

public class ActivityIndicator : MonoBehaviour {
    public List<Material> Colors;
    public GUIText message;
    float finish = 5; // seconds
    float time;
    float perc;

    void Awake()
    {
    }
  
    void Update() // timer and fade
    {
        if (time > finish)
        {
            return;
        }
        // run the timer and do stuff...
        time += Time.deltaTime;

        this.renderer.material.SetFloat("_Cutoff", Mathf.InverseLerp(finish, 0, time));
        // For example, 2.5 s gives 50.
        perc = time*100 / finish;
        message.text = "    Getting the    \nlatest from actable\n      "+ perc.ToString("#0")+"%";
    }
}
