/*
 * A button hung from a 2D DistanceJoint2D, either on another PhysicsButton's body or on a fixed
 * world point, with a UI Image drawn as the rope. Awake adds the Rigidbody2D and moves the line
 * image out to be a sibling of the button. Start builds the joint, which reads anchor.body, so the
 * anchor's Awake must already have run. Update stretches and turns the line every frame to join
 * the button to its anchor.
 */
using UnityEngine;

public class PhysicsButton : GenericButton
{
    public PhysicsButton anchor;
    public UnityEngine.UI.Image line;

    [SerializeField]
    private Vector3 anchorPosition;
    [SerializeField]
    private float distance;

    /// <summary>
    /// Both are added in code at runtime rather than set up in the scene.
    /// </summary>
    public DistanceJoint2D joint { get; private set; }
    public Rigidbody2D body { get; private set; }
    private Vector2 lineSize;

    protected override void Awake()
    {
        base.Awake();

        body = InitializeRigidBody();

        // Adjust Line
        line.rectTransform.pivot = new Vector2(0.5f, 1f);
        // Only the height of the stored size changes later; the width keeps its design value.
        lineSize = line.rectTransform.sizeDelta;

        // Reparenting keeps the line's world position and stops it moving or turning with the
        // button. Taking the button's sibling index pushes the button one place later, so the line
        // draws behind it.
        line.transform.SetParent(transform.parent, true);
        line.transform.SetSiblingIndex(transform.GetSiblingIndex());
        line.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// The anchor's x is taken from the button's own position while y and z keep their serialized
    /// values. The joint is built here rather than in Awake so that the anchor body exists. The
    /// spawn x is shifted by an integer from -100 to 99, and the anchored y is negated.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        // Position
        anchorPosition.x = transform.position.x;

        // Joint
        joint = InitializeJoint();

        // Spawn offset
        rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x + Random.Range(-100, 100), -rectTransform.anchoredPosition.y);
    }
	
    void Update()
    {
        // Update Line
        if (line)
        {
            // This local hides the field: it holds the anchor button's live position, or the fixed
            // point when there is no anchor button.
            Vector3 anchorPosition = anchor ? anchor.transform.position : this.anchorPosition;
            Vector3 dir = anchorPosition - transform.position;

            // One world unit becomes 100 UI units of line height; a distance of 2.5 gives a height
            // of 250.
            lineSize.y = dir.magnitude*100;
            line.transform.position = anchorPosition;
            line.rectTransform.sizeDelta = lineSize;
            // The top pivot sits at the anchor and local up points at the anchor, so the rect runs
            // down from the anchor toward the button.
            line.transform.rotation = Quaternion.LookRotation(Vector3.forward, dir);            
        }
	}

    private Rigidbody2D InitializeRigidBody()
    {
        Rigidbody2D body = gameObject.AddComponent<Rigidbody2D>();
        body.drag = 2f;
        body.gravityScale = 3f;
        // Freezing rotation keeps the button upright while it swings.
        body.constraints = RigidbodyConstraints2D.FreezeRotation;
        return body;
    }

    private DistanceJoint2D InitializeJoint()
    {
        DistanceJoint2D joint = gameObject.AddComponent<DistanceJoint2D>();
        // With maxDistanceOnly the joint behaves like a rope: the button can come closer to the
        // anchor but never move farther than distance.
        joint.maxDistanceOnly = true;

        if (anchor)
        {
            joint.connectedBody = anchor.body;
            joint.distance = distance;
        }
        else
        {
            // With no connected body, connectedAnchor is read as a world-space point.
            joint.connectedAnchor = anchorPosition;
            joint.distance = distance;
        }

        return joint;
    }
}
