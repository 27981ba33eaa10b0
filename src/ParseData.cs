/*
 * Declares an empty ParseData class with no members or behavior.
 */
using Parse;

using UnityEngine;

public class ParseData
{
    
}
