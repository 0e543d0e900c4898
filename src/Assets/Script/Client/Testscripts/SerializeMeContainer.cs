using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Test/SerializeMeContainer")]
public class SerializeMeContainer : MonoBehaviour
{
    public SerializeMe oneLala;
    public List<SerializeMe> multipleLala;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
