using UnityEngine;

/** @brief something Align can place along the screen's borders */
public interface Alignable
{
    Vector2 getScreenSize();
    /// <summary>
    /// Each axis has its own setter, so one axis can be placed without moving the other.
    /// </summary>
    void setXPositionInScreenSpace(float x);
    void setYPositionInScreenSpace(float y);
}

/** @brief a component that sets up its own transforms when Positionator places its object */
public interface ISpecialTransformation
{
    void InitTransforms();
}
