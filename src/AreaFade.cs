/*
 * Declares IFade, a contract exposing a readable and writable float Range.
 */
using UnityEngine;

public interface IFade
{
    float Range { get; set; }
}
