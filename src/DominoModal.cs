/*
 * Declares a modal that uses EndRoundModal unchanged, with no members of its own.
 */
using UnityEngine;
using Melvenex;
public class DominoModal : EndRoundModal {}
