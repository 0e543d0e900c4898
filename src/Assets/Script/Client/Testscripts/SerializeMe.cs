/*
 * Serializable test data: an enum choice, a name and a number.
 */
using System;
using UnityEngine;

[Serializable]
public class SerializeMe {

    public enum Letter { A, B };
    public Letter l;
    public string name;
    public int lala;
}
