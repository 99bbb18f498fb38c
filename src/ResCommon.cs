/*
 * Looks up shaders by name through Shader.Find, via one shared static instance.
 */
using UnityEngine;

public class ResCommon
{
    public static readonly ResCommon instance = new ResCommon();

    public Shader findShader(string name)
    {
        return Shader.Find(name);
    }
}
