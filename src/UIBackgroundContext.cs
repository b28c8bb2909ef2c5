/*
 * An empty BaseContext subclass that other contexts add and hide by type.
 */
using UnityEngine;
using Binding;

public class UIBackgroundContext : BaseContext {

}
