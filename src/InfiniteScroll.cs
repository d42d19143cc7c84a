/*
 * Scrolls a RawImage's texture by shifting its UV rect by _speed per second each frame while
 * keeping its size.
 */
using UnityEngine;
using UnityEngine.UI;

public class InfiniteScroll : MonoBehaviour
{
    [SerializeField] private RawImage _image;
    [SerializeField] private Vector2 _speed;
    private void Update()
    {
        _image.uvRect = new Rect(_image.uvRect.position + _speed * Time.deltaTime, _image.uvRect.size);
    }

}
