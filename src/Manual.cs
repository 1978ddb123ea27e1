/*
 * An empty View subtype, so all of its behavior comes from View.
 */
using UnityEngine;

class Manual : View {
}
