/*
 * Holds a scene description: the person position; bushes, walls, logs, trees and wind effector
 * positions with companion float lists; a zoom size; and a numX by numY vector grid. The grid is
 * stored as three flat int lists in fixed point, and initV must run before setV or getV so the
 * lists have their full size.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameSceneObjectsSetup
{
    public int numX;
    public int numY;
    /// <summary>
    /// Clears and refills with zeros, so calling it again resizes the grid and discards old values.
    /// </summary>
    public void initV(int numX, int numY){
        this.numX = numX;
        this.numY = numY; 
        vx.Clear();
        vy.Clear();
        vz.Clear();
        
        for (int x = 0; x < numX; x++)
        {
            for (int y = 0; y < numY; y++){
                vx.Add(0);
                vy.Add(0);
                vz.Add(0);
            }
        }
    }

    public void setV(int x, int y, Vector3 v){
        // The flat index runs x-major, e.g. numY 10 maps (3, 4) to 34. Each component is stored
        // rounded to millionths, e.g. 0.1234567 becomes 123457, so magnitudes beyond about 2147 do
        // not fit in an int.
        vx[x*numY+y] = (int)System.Math.Round((v.x*precision), 0);
        vy[x*numY+y] = (int)System.Math.Round((v.y*precision), 0);
        vz[x*numY+y] = (int)System.Math.Round((v.z*precision), 0);
    }

    /// <summary>
    /// Dividing by the float precision turns the stored integers back into floats, losing anything
    /// finer than a millionth.
    /// </summary>
    public Vector3 getV(int x, int y){
        return new Vector3(
            vx[x*numY + y] / precision, 
            vy[x*numY + y] / precision, 
            vz[x*numY + y] / precision);
    }
    

    public Vector3 person = Vector3.zero;
    public List<Vector3> bushes = new List<Vector3>();
    public List<float> bushesFlowable = new List<float>();
    public List<Vector3> walls = new List<Vector3>();
    public List<Vector3> logs = new List<Vector3>();
    public List<Vector3> trees = new List<Vector3>();
    public List<float> treesFlowable = new List<float>();
    public List<Vector3> windEffector = new List<Vector3>();
    public List<float> windEffectorScaleX = new List<float>();
    public List<float> windEffectorScaleY = new List<float>();
    public List<float> windEffectorRotation = new List<float>();
    public List<float> windEffectorWe = new List<float>();
    public List<float> windEffectorFlowableMaterialValue = new List<float>();

    public List<int> vx = new List<int>();
    public List<int> vy = new List<int>();
    public List<int> vz = new List<int>();

    float precision = 1000000.0f;

    public float zoomSize = 55.0f;
}
