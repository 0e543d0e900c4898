/** @brief something that is sent or stored as JSON text */
public interface JsonSerializable
{
    string toJson();
    void fromJson(string json);
}
