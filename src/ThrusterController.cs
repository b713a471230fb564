using UnityEngine;

// Место потока на ранце: от него зависит, при каком движении поток включается.
public enum ThrusterRole { Back, Front, Left, Right, Bottom, Top }

[System.Serializable]
public class Thruster
{
    // Необязательный источник звука этого потока.
    public AudioSource audioSource;

    // Необязательное имя, для удобства чтения в Inspector / консоли.
    public string label;
    public ThrusterRole role;

    // Система частиц, подключённая к этому потоку (например,
    // "Jetpack_Back_Top_L" и т. п.).
    public ParticleSystem particles;

    // Базовое значение rateOverTimeMultiplier этого потока; заполняется в Awake.
    [HideInInspector]
    public float baseRate;

    [HideInInspector]
    public float currentIntensity;

    [Range(0f, 5f)]
    public float maxIntensity = 1f;
}
public class ThrusterController : MonoBehaviour
{
    // Резервные ссылки, если компонент назначен не в Inspector.

    public PlayerController player;
    public FlightController flight;
    // --- Таблица соответствия -------------------------------------

    public Thruster[] thrusters;


    // --- Пороги ---------------------------------------------------

    // Минимальная скорость в проекции на локальные оси для включения потока.
    // Предотвращает постоянное пульсирование на минимальных шевелениях.
    [Header("Пороги")]
    public float speedThreshold = 0.5f;

    // Порог ускорения, выше которого поток считается тормозящим
    // или разгоняющим против текущего движения.
    public float brakeThreshold = 1f;

    // Порог угловой скорости (градусов в секунду). Левый/правый потоки срабатывают,
    // когда игрок резко поворачивает камерой.
    public float turnThreshold = 15f;

    // Нижний поток также включается, пока вертикальная скорость выше этого значения.
    public float hoverFallSpeedLimit = -2f;
    // --- Дым --------------------------------------------------------

    // Резервная частота испускания, если у системы частиц она не задана.
    [Header("Дым")]
    public float defaultRate = 50f;

    // Скорость убывания/нарастания мощности. Большое значение - резкие переключения;
    // малое - медленное, размытое включение и выключение.
    public float intensitySmoothing = 15f;
    void Awake()
    {
        if (player == null)
            player = GetComponent<PlayerController>();
        if (flight == null)
            flight = GetComponent<FlightController>();
        if (thrusters == null || thrusters.Length == 0)
            FindThrusters();

        InitParticles();
    }

    void Start()
    {
        prevWorldVel = WorldVelocity();
    }

    void FindThrusters()
    {
        var found = new System.Collections.Generic.List<Thruster>();
        foreach (var ps in GetComponentsInChildren<ParticleSystem>(true))
        {
            string n = ps.gameObject.name.ToLower();
            ThrusterRole role;

            // Name keywords are checked in this order, so a name containing both "back" and "left"
            // becomes Back.
            if (n.Contains("back")) role = ThrusterRole.Back;
            else if (n.Contains("front") || n.Contains("shoulder")) role = ThrusterRole.Front;
            else if (n.Contains("left") || n.Contains("side_l")) role = ThrusterRole.Left;
            else if (n.Contains("right") || n.Contains("side_r")) role = ThrusterRole.Right;
            else if (n.Contains("bottom") || n.Contains("down")) role = ThrusterRole.Bottom;
            else if (n.Contains("top") || n.Contains("up")) role = ThrusterRole.Top;
            else
            {
                // Names with no keyword fall back to the dominant local axis of the emitter's
                // position relative to the pack.
                var local = transform.InverseTransformPoint(ps.transform.position);
                float ax = Mathf.Abs(local.x), ay = Mathf.Abs(local.y), az = Mathf.Abs(local.z);
                if (az > ax && az > ay) role = local.z > 0 ? ThrusterRole.Front : ThrusterRole.Back;
                else if (ax > ay) role = local.x > 0 ? ThrusterRole.Right : ThrusterRole.Left;
                else role = local.y > 0 ? ThrusterRole.Top : ThrusterRole.Bottom;
            }

            var audio = ps.GetComponentInChildren<AudioSource>(true);
            found.Add(new Thruster
            {
                label = ps.gameObject.name,
                role = role,
                particles = ps,
                audioSource = audio,
            });
        }
        thrusters = found.ToArray();
    }

    // Гарантируем, что каждый зарегистрированный поток имеет запущенную систему частиц
    // и аудиомодуль, а исходный множитель скорости сохранён один раз до изменения.
    void InitParticles()
    {
        foreach (var t in thrusters)
        {
            if (t == null || t.particles == null) continue;
            if (t.audioSource != null)
            {
                t.audioSource.loop = true;
                t.audioSource.volume = 0f;
                t.audioSource.Play();
            }
            var emission = t.particles.emission;
            // Remember the authored emission rate once, then start silent; intensity later scales
            // this base instead of compounding.
            t.baseRate = (emission.rateOverTimeMultiplier > 0f)
                ? emission.rateOverTimeMultiplier
                : defaultRate;
            emission.rateOverTimeMultiplier = 0f;

            var main = t.particles.main;
            main.loop = true;
            // Particles and sound keep playing permanently; only emission rate and volume turn a
            // thruster on or off.
            if (!t.particles.isPlaying)
                t.particles.Play();
        }
    }

    Vector3 WorldVelocity()
    {
        if (player == null) return Vector3.zero;
        Vector3 v = player.HorizontalVelocity;
        v.y = player.VerticalVelocity;
        return v;
    }

    // LateUpdate, чтобы прочитать скорости за текущий кадр (после Update игрока).
    // --- Состояние ------------------------------------------------

    private Vector3 prevWorldVel;
    void LateUpdate()
    {
        if (player == null || flight == null || thrusters == null || Time.timeScale == 0f)
            return;

        // Скорость и ускорение игрока вычисляются в мировых осях,
        // а затем переводятся в локальные оси пакета
        // непосредственно перед проверкой роли частиц.

        Vector3 worldVelocity = WorldVelocity();
        // Acceleration from frame-to-frame velocity change, clamped to 100 so a jump impulse or
        // tiny dt does not produce an extreme spike.
        Vector3 worldAccel = Vector3.ClampMagnitude(
            (worldVelocity - prevWorldVel) / Time.deltaTime, 100f);
        prevWorldVel = worldVelocity;

        Vector3 v = transform.InverseTransformDirection(worldVelocity);
        Vector3 a = transform.InverseTransformDirection(worldAccel);
        float rotationSpeed = player.YawSpeed;
        bool flightActive = flight.IsFlying;

        // Период демпфирования этого кадра — преобразуется в коэффициент сглаживания
        // для последовательных движений Lerp.
        float smoothStep = 1f - Mathf.Exp(-intensitySmoothing * Time.deltaTime);

        foreach (var t in thrusters)
        {
            if (t == null || t.particles == null) continue;

            bool active = flightActive
                && Evaluate(t.role, v, a, rotationSpeed);

            // Целевая интенсивность: максимум для активного потока, иначе ноль.
            float target = 0f;

            if (active)
                target = t.maxIntensity;

            // Включаем поток сразу, не дожидаясь медленного нарастания.
            if (target > 0f && t.currentIntensity < 0.01f)
                t.currentIntensity = target;

            t.currentIntensity = Mathf.Lerp(t.currentIntensity, target, smoothStep);

            // Обнуляем, чтобы затухание не длилось вечно.
            if (t.currentIntensity < 0.001f)
                t.currentIntensity = 0f;

            // rateOverTimeMultiplier перезаписывается, а не умножается на предыдущее значение.
            var emission = t.particles.emission;
            emission.rateOverTimeMultiplier = t.baseRate * t.currentIntensity;
            if (t.audioSource != null)
                t.audioSource.volume = t.currentIntensity / t.maxIntensity;
        }
    }

    // Возвращает true, если поток вдоль направления dir должен работать.
    bool Push(float v, float a, float dir)
    {
        v *= dir;
        a *= dir;

        return v > speedThreshold && a > -brakeThreshold
            || v < -speedThreshold && a > brakeThreshold;
    }

    bool Evaluate(ThrusterRole role, Vector3 v, Vector3 a,
                  float yawSpeed)
    {
        // Adds the idle sink speed so the ordinary flight sink counts as zero vertical motion for
        // the Bottom and Top thrusters.
        float verticalFall = v.y + flight.flyIdleSinkSpeed;
        switch (role)
        {
            case ThrusterRole.Back:
                return Push(v.z, a.z, 1);
            case ThrusterRole.Front:
                return Push(v.z, a.z, -1);
            case ThrusterRole.Left:
                return Push(v.x, a.x, 1) || yawSpeed > turnThreshold;
            case ThrusterRole.Right:
                return Push(v.x, a.x, -1)
                    || yawSpeed < -turnThreshold;
            case ThrusterRole.Bottom:
                return Push(verticalFall, a.y, 1)
                    || v.y > hoverFallSpeedLimit;
            case ThrusterRole.Top:
                return Push(verticalFall, a.y, -1);
            default:
                return false;
        }
    }
}
