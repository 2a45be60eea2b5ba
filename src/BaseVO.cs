/*
 * Empty base type that value objects such as responses derive from.
 */
using UnityEngine;

public class BaseVO
{

}
