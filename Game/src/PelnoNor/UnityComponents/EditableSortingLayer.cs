/*
 * Empty component that makes Unity require a Renderer on the same GameObject.
 */
using UnityEngine;

namespace PelnoNor.UnityComponents
{
  [RequireComponent( typeof( Renderer ) )]
  public class EditableSortingLayer : MonoBehaviour
  {}
}
