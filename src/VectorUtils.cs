using UnityEngine;

public static class VectorUtils
{
    public enum CardinalDirection
    {
        LEFT = 0,
        RIGHT = 1,
        UP = 2,
        DOWN = 3,
    }
        
    public static Vector2 GetVectorForCardinalDirection(CardinalDirection in_direction)
    {
        switch (in_direction)
        {
            case CardinalDirection.LEFT:
                return Vector2.left;
            case CardinalDirection.RIGHT:
                return Vector2.right;
            case CardinalDirection.UP:
                return Vector2.up;
            case CardinalDirection.DOWN:
                return Vector2.down;
            default:
                return Vector2.zero;
        }
    }

    //Extension method to parse a string vector representation into an actual Vector3
    public static void Parse(this ref Vector3 in_vector, string stringVector)
    {   
        // Starts at 1 to skip one leading character, such as an opening bracket.
        int splitPoint = 1;    

        int comma = 0;
        int prevComma = 0;

        comma = stringVector.IndexOf(",");
        prevComma = comma;
        float x = float.Parse(stringVector.Substring(splitPoint, comma - 1));

        splitPoint = prevComma + 1;
        comma = stringVector.IndexOf(",", prevComma + 1);
        prevComma = comma;
        float y = float.Parse(stringVector.Substring(splitPoint, comma - splitPoint));

        splitPoint = prevComma + 1;
        comma = stringVector.Length - 1;
        prevComma = comma;
        float z = float.Parse(stringVector.Substring(splitPoint, comma - splitPoint));   

        // The vector is passed by reference, so this Set changes the caller's vector.
        in_vector.Set(x, y, z);
    }


    //Extension method to parse a string vector representation into an actual Vector2
    public static void Parse(this ref Vector2 in_vector, string stringVector)
    {
        int splitPoint = 1;     

        int comma = 0;
        int prevComma = 0;

        comma = stringVector.IndexOf(",");
        prevComma = comma;
        float x = float.Parse(stringVector.Substring(splitPoint, comma - 1));

        splitPoint = prevComma + 1;
        comma = stringVector.Length - 1;
        prevComma = comma;
        float y = float.Parse(stringVector.Substring(splitPoint, comma - splitPoint));

        // Set acts on the caller's vector here, the same as in the Vector3 overload.
        in_vector.Set(x, y);
    }
}
