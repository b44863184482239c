/*
 * Steps through the animations list by swipe. While exactly numberOfFingers touches are down,
 * Update adds up movement along one axis. On release, the sign of the total calls Forward or
 * Backward, and both wrap around the list.
 */
using UnityEngine;

[RequireComponent(typeof(Animation))]
public class SwipeAnimate : MonoBehaviour {

public string[] animations;
public bool invertAxis;
private int currentIndex = -1;
private float movement;

public int numberOfFingers = 1;
public bool xAxisGesture = true;

void Start () {
for(var i = 0; i < animations.Length; i++){
    if(animation.clip != null && animations[i]==animation.clip.name){
        currentIndex = i;
    }
}
}
void Update () {
if(Input.touchCount == numberOfFingers ){
if(Input.touches[0].phase == TouchPhase.Moved){
movement += (xAxisGesture) ? Input.touches[0].deltaPosition.x : Input.touches[0].deltaPosition.y;
}
}
if(movement !=0  && Input.touchCount==0){
// Unless invertAxis is set, the sum is negated, so a rightward swipe totalling +40 becomes -40 and
// calls Backward.
movement = (invertAxis) ? movement : movement*-1;
if(movement > 0){
Forward();
}else if(movement < 0){
Backward();
}
movement = 0;
}
}
void Forward(){
    currentIndex += 1;
    if(currentIndex >= animations.Length){
        currentIndex = 0;
    }
    animation.Play(animations[currentIndex]);
}
void Backward(){
    currentIndex -= 1;
    if(currentIndex < 0){
        currentIndex = (animations.Length -1);
    }
    animation.Play(animations[currentIndex]);
}
}
