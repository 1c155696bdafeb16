/*
 * Walks an animated 2D body toward its target each frame until it is within maxDistance, passing
 * the heading to the animator. After movement it sets the sprite sorting order from its height
 * against the current biome's maximum, so objects lower on screen draw in front.
 */
using UnityEngine;

public class Animal : MonoBehaviour
{
    [SerializeField] private Rigidbody2D rb;
    [SerializeField] private Animator animator;

    [SerializeField] private SpriteRenderer rend;

    [SerializeField]
    private float moveSpeed = 0.3f;

    [SerializeField]
    private float maxDistance = 0.4f;

    private bool moving = false;

    private bool sitting = false;

    private bool sleeping = false;



    private IBiome currentBiome
    {
        get
        {
            return PipelineRequester.getInstance?.currentBiome;
        }
    }

    // Start is called before the first frame update
    void Start()
    {

    }

    private Transform target;
    public void SetTarget(Transform target)
    {
        this.target = target;
    }
    // Update is called once per frame
    void Update()
    {
        // Without a target the body stays still and the animator keeps its last values.
        if (!target) return;


        Vector2 direction = target.position - transform.position;
        direction.Normalize();

        float distance = Vector2.Distance(target.position, transform.position);

        if (distance > maxDistance)
        {
            moving = true;
        }
        else
        {
            moving = false;
        }


        if (moving)
        {
            //move towards target
            animator.SetFloat("Horizontal", direction.x);
            animator.SetFloat("Vertical", direction.y);
            // The direction is normalized, so Speed receives 1 for any nonzero offset.
            animator.SetFloat("Speed", direction.sqrMagnitude);

            rb.MovePosition(rb.position + direction * moveSpeed * Time.fixedDeltaTime);
        }


        animator.SetBool("Moving", moving);
    }


    private void LateUpdate()
    {
        if (currentBiome != null){
            // Order is maxY minus floor(y / 0.16) plus one, never below 3: with maxY 20, y 0 gives
            // 21, and y 4 gives about -4, raised to 3.
            if (rend)
                rend.sortingOrder = currentBiome.getMaxY() - Mathf.FloorToInt(transform.position.y / 0.16f) + 1 < 3 ? 3 : currentBiome.getMaxY() - Mathf.FloorToInt(transform.position.y / 0.16f) + 1;
        }
    }
}
